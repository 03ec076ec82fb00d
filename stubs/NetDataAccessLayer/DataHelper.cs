// Stand-in for KellermanSoftware.NetDataAccessLayer, which no registry serves: writes and reads database
// schemas through the provider. UserName and LicenseKey are held as given; nothing checks them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using KellermanSoftware.NetDataAccessLayer.Attributes;

namespace KellermanSoftware.NetDataAccessLayer
{
    public class DataHelper
    {
        private readonly BaseDatabaseProvider _provider;

        public DataHelper(BaseDatabaseProvider provider)
        {
            _provider = provider;
        }

        public string UserName { get; set; }

        public string LicenseKey { get; set; }

        public void Setup(List<Table> tables)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A script that creates the tables, referenced tables first, with their keys and indexes.
        /// </summary>
        public string GenerateTablesSql(List<Table> tables)
        {
            return ToScript(ParentsFirst(tables).SelectMany(CreateTableSql));
        }

        public string GenerateUpgradeTableSql(List<Table> tables)
        {
            throw new NotImplementedException();
        }

        public void OpenConnection()
        {
            _provider.OpenConnection();
        }

        public List<Table> GetDatabaseTables()
        {
            throw new NotImplementedException();
        }

        #region SQL

        private static string ToScript(IEnumerable<string> statements)
        {
            return string.Concat(statements.Select(o => o + ";" + Environment.NewLine + Environment.NewLine));
        }

        /// <summary>
        /// Each table after the tables that it references, where references do not go round.
        /// </summary>
        private static List<Table> ParentsFirst(List<Table> tables)
        {
            var ordered = new List<Table>();
            var remaining = tables.ToList();
            while (remaining.Count > 0)
            {
                Table next = remaining.FirstOrDefault(t => t.Fields.All(f => f.ForeignKeyTable == null || f.ForeignKeyTable == t || !remaining.Contains(f.ForeignKeyTable)))
                    ?? remaining[0];
                ordered.Add(next);
                remaining.Remove(next);
            }
            return ordered;
        }

        private string Quote(string name)
        {
            return _provider.OpenQuote + name + _provider.CloseQuote;
        }

        private string QuoteList(IEnumerable<string> names)
        {
            return string.Join(", ", names.Select(Quote));
        }

        private static bool IsAutoNumbered(Field field)
        {
            return field.IsPrimaryKey && field.KeyType != PrimaryKeyType.Assign
                && (field.DatabaseType == DbType.Int16 || field.DatabaseType == DbType.Int32 || field.DatabaseType == DbType.Int64);
        }

        private string ColumnSql(Field field)
        {
            string type = _provider.GetDatabaseTypeForDbType(field.DatabaseType.Value, field.IsLongText);
            if (!field.IsLongText && BaseDatabaseProvider.IsStringType(field.DatabaseType.Value) && !type.Contains("("))
            {
                type += "(" + (field.Length > 0 ? field.Length : 255) + ")";
            }

            if (IsAutoNumbered(field))
            {
                type = _provider.AutoNumberType(type);
            }

            return Quote(field.ColumnName) + " " + type
                + (field.AllowDbNull ? string.Empty : " NOT NULL")
                + (field.Unique && !field.IsPrimaryKey ? " UNIQUE" : string.Empty);
        }

        private string ActionSql(string clause, ForeignKeyAction? action, bool onDelete)
        {
            string sql = action.HasValue ? _provider.ForeignKeyActionSql(action.Value, onDelete) : null;
            return sql == null ? string.Empty : clause + sql;
        }

        private string ConstraintName(string prefix, Table table, string columnName = null)
        {
            return Quote((prefix + "_" + table.TableName + (columnName == null ? string.Empty : "_" + columnName)).Replace(" ", "_"));
        }

        /// <summary>
        /// The CREATE TABLE with its primary and foreign keys, then its indexes.
        /// </summary>
        private IEnumerable<string> CreateTableSql(Table table)
        {
            var lines = table.Fields.Select(ColumnSql).ToList();

            List<Field> keys = table.PrimaryKey != null
                ? new List<Field> { table.PrimaryKey }
                : table.Fields.Where(f => f.IsCompositeKey).ToList();
            bool keyInColumn = table.PrimaryKey != null && IsAutoNumbered(table.PrimaryKey) && _provider.AutoNumberType(string.Empty).Contains("PRIMARY KEY");
            if (keys.Count > 0 && !keyInColumn)
            {
                lines.Add($"CONSTRAINT {ConstraintName("PK", table)} PRIMARY KEY ({QuoteList(keys.Select(k => k.ColumnName))})");
            }

            foreach (Field field in table.Fields.Where(f => f.ForeignKeyTable?.PrimaryKey != null))
            {
                lines.Add($"CONSTRAINT {ConstraintName("FK", table, field.ColumnName)} FOREIGN KEY ({Quote(field.ColumnName)})"
                    + $" REFERENCES {Quote(field.ForeignKeyTable.TableName)} ({Quote(field.ForeignKeyTable.PrimaryKey.ColumnName)})"
                    + ActionSql(" ON DELETE ", field.ForeignKeyDeleteAction, true)
                    + ActionSql(" ON UPDATE ", field.ForeignKeyUpdateAction, false));
            }

            yield return $"CREATE TABLE {Quote(table.TableName)} ({Environment.NewLine}    "
                + string.Join("," + Environment.NewLine + "    ", lines) + Environment.NewLine + ")";

            foreach (Index index in table.Indexes)
            {
                yield return IndexSql(table, index);
            }
        }

        private string IndexSql(Table table, Index index)
        {
            string columns = string.Join(", ", index.IndexColumns.Select(c => Quote(c.ColumnName) + (c.IsAscending ? " ASC" : " DESC")));
            return $"CREATE {(index.IsUnique ? "UNIQUE " : string.Empty)}INDEX {Quote(index.IndexName)} ON {Quote(table.TableName)} ({columns})";
        }

        #endregion
    }
}
