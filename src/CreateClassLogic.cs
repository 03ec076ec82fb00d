/*
 * Writes a C# source file for one table from a list: it finds the table by exact name, emits a
 * namespace and a class named from the table's singular form, and adds one auto property per
 * field. Identifier and TypeName are internal helpers that CreateVbClassLogic also calls, so a
 * change to either changes both the C# and the VB output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using KellermanSoftware.NetDataAccessLayer;

namespace Tortalia.EasyDatabaseCreatorLogic
{
    /// <summary>
    /// Writes a C# class for a table: one public property per field, named after its column.
    /// </summary>
    public class CreateClassLogic
    {
        /// <summary>
        /// Lists all 27 DbType members, so TypeName finds an entry for any field whose DatabaseType
        /// is set.
        /// </summary>
        private static readonly Dictionary<DbType, Type> ClrTypes = new Dictionary<DbType, Type>
        {
            [DbType.AnsiString] = typeof(string),
            [DbType.AnsiStringFixedLength] = typeof(string),
            [DbType.String] = typeof(string),
            [DbType.StringFixedLength] = typeof(string),
            [DbType.Xml] = typeof(string),
            [DbType.Binary] = typeof(byte[]),
            [DbType.Boolean] = typeof(bool),
            [DbType.Byte] = typeof(byte),
            [DbType.SByte] = typeof(sbyte),
            [DbType.Currency] = typeof(decimal),
            [DbType.Decimal] = typeof(decimal),
            [DbType.VarNumeric] = typeof(decimal),
            [DbType.Date] = typeof(DateTime),
            [DbType.DateTime] = typeof(DateTime),
            [DbType.DateTime2] = typeof(DateTime),
            [DbType.DateTimeOffset] = typeof(DateTimeOffset),
            [DbType.Time] = typeof(TimeSpan),
            [DbType.Double] = typeof(double),
            [DbType.Single] = typeof(float),
            [DbType.Guid] = typeof(Guid),
            [DbType.Int16] = typeof(short),
            [DbType.Int32] = typeof(int),
            [DbType.Int64] = typeof(long),
            [DbType.UInt16] = typeof(ushort),
            [DbType.UInt32] = typeof(uint),
            [DbType.UInt64] = typeof(ulong),
            [DbType.Object] = typeof(object),
        };

        private readonly List<Table> _tables;

        public CreateClassLogic(List<Table> tables)
        {
            _tables = tables;
        }

        public void CreateClassFromTable(string nameSpace, string tableName, string filePath)
        {
            // First throws InvalidOperationException when no table has exactly this name; the
            // comparison is case-sensitive.
            Table table = _tables.First(o => o.TableName == tableName);
            var code = new StringBuilder();
            code.AppendLine("namespace " + nameSpace);
            code.AppendLine("{");
            // The class name is the table's Singular passed through Identifier; the namespace is
            // written as given, unchecked.
            code.AppendLine("    public class " + Identifier(table.Singular));
            code.AppendLine("    {");
            foreach (Field field in table.Fields)
            {
                // For a field named Order Date of DbType.DateTime that allows null, this writes
                // public System.DateTime? OrderDate { get; set; }.
                code.AppendLine($"        public {TypeName(field)} {Identifier(field.ColumnName)} {{ get; set; }}");
            }
            code.AppendLine("    }");
            code.AppendLine("}");
            // The whole text is built before anything is written, and any file already at filePath
            // is overwritten.
            File.WriteAllText(filePath, code.ToString());
        }

        /// <summary>
        /// The name without the characters that can't stand in an identifier.
        /// </summary>
        internal static string Identifier(string name)
        {
            // Keeps letters, digits and underscores only: Order Date becomes OrderDate, and
            // 2nd-Line becomes 2ndLine before the next step.
            string identifier = new string(name.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            // An empty result or a leading digit gets an underscore in front, so 2ndLine becomes
            // _2ndLine and a name made only of spaces or symbols becomes _.
            return identifier.Length == 0 || char.IsDigit(identifier[0]) ? "_" + identifier : identifier;
        }

        /// <summary>
        /// The full .NET type name of the field, nullable where a value type allows null.
        /// </summary>
        internal static string TypeName(Field field)
        {
            // DatabaseType.Value throws when the field has no type set; FullName gives names such
            // as System.Int32 and System.Byte[].
            Type type = ClrTypes[field.DatabaseType.Value];
            // Only value types get the ? suffix, so an int that allows null becomes System.Int32?
            // while a string or byte array stays unmarked.
            return type.FullName + (type.IsValueType && field.AllowDbNull ? "?" : string.Empty);
        }
    }
}
