using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using KellermanSoftware.NetDataAccessLayer;

namespace Tortalia.EasyDatabaseCreatorLogic
{
    /// <summary>
    /// Writes a VB.NET class for a table: one public property per field, named after its column.
    /// </summary>
    public class CreateVbClassLogic
    {
        private readonly List<Table> _tables;

        public CreateVbClassLogic(List<Table> tables)
        {
            _tables = tables;
        }

        public void CreateVbClassFromTable(string nameSpace, string tableName, string filePath)
        {
            Table table = _tables.First(o => o.TableName == tableName);
            var code = new StringBuilder();
            code.AppendLine("Namespace " + nameSpace);
            code.AppendLine("    Public Class " + CreateClassLogic.Identifier(table.Singular));
            foreach (Field field in table.Fields)
            {
                // Brackets let a name that is also a VB keyword, such as Date, stand as a property.
                string typeName = CreateClassLogic.TypeName(field).Replace("[]", "()");
                code.AppendLine($"        Public Property [{CreateClassLogic.Identifier(field.ColumnName)}] As {typeName}");
            }
            code.AppendLine("    End Class");
            code.AppendLine("End Namespace");
            File.WriteAllText(filePath, code.ToString());
        }
    }
}
