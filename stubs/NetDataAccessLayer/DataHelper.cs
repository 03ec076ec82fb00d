// Stand-in for KellermanSoftware.NetDataAccessLayer, which no registry serves: writes and reads database
// schemas through the provider. UserName and LicenseKey are held as given; nothing checks them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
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

        /// <summary>
        /// Creates the database where it is missing, then what the tables have and it lacks.
        /// </summary>
        public void Setup(List<Table> tables)
        {
            _provider.CreateDatabaseIfMissing();
            WithConnection(connection =>
            {
                foreach (string statement in UpgradeStatements(connection, tables))
                {
                    Execute(connection, statement);
                }
                return true;
            });
        }

        /// <summary>
        /// A script that creates the tables, referenced tables first, with their keys and indexes.
        /// </summary>
        public string GenerateTablesSql(List<Table> tables)
        {
            return ToScript(ParentsFirst(tables).SelectMany(CreateTableSql));
        }

        /// <summary>
        /// The SQL that brings the live database to the tables; empty when the two agree.
        /// </summary>
        public string GenerateUpgradeTableSql(List<Table> tables)
        {
            return ToScript(WithConnection(connection => UpgradeStatements(connection, tables)));
        }

        public void OpenConnection()
        {
            _provider.OpenConnection();
        }

        /// <summary>
        /// The tables of the live database, with their keys, foreign keys and indexes.
        /// </summary>
        public List<Table> GetDatabaseTables()
        {
            return WithConnection(ReadTables);
        }

        #region Live database

        /// <summary>
        /// Runs the work on the open connection, or on one opened and closed for it.
        /// </summary>
        private T WithConnection<T>(Func<DbConnection, T> work)
        {
            if (_provider.Connection?.State == ConnectionState.Open)
            {
                return work(_provider.Connection);
            }

            using (DbConnection connection = _provider.CreateConnection(_provider.ConnectionString))
            {
                connection.Open();
                return work(connection);
            }
        }

        private static void Execute(DbConnection connection, string sql)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private static List<object[]> Query(DbConnection connection, string sql)
        {
            var rows = new List<object[]>();
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        private static bool Flag(object value) => value != DBNull.Value && Convert.ToBoolean(value);

        private static ForeignKeyAction ParseAction(string rule)
        {
            return (ForeignKeyAction)Enum.Parse(typeof(ForeignKeyAction), rule.Replace(" ", string.Empty), true);
        }

        private List<Table> ReadTables(DbConnection connection)
        {
            var tables = new Dictionary<string, Table>();
            foreach (object[] row in Query(connection, _provider.ColumnsSql))
            {
                string tableName = (string)row[0];
                if (!tables.TryGetValue(tableName, out Table table))
                {
                    tables.Add(tableName, table = new Table { TableName = tableName });
                }

                string sqlType = (string)row[2];
                var field = new Field
                {
                    Table = table,
                    ColumnName = (string)row[1],
                    DatabaseType = _provider.GetDbTypeForDatabaseType(sqlType, out bool isLongText),
                    IsLongText = isLongText,
                    AllowDbNull = Flag(row[4]),
                    IsPrimaryKey = Convert.ToInt32(row[5]) > 0,
                    KeyType = Flag(row[6]) ? PrimaryKeyType.Identity : PrimaryKeyType.Assign,
                    Unique = Flag(row[7]),
                };
                if (!isLongText && field.DatabaseType.HasValue && BaseDatabaseProvider.IsStringType(field.DatabaseType.Value))
                {
                    Match length = Regex.Match(sqlType, @"\((\d+)\)");
                    field.Length = row[3] != DBNull.Value ? Convert.ToInt32(row[3]) : length.Success ? int.Parse(length.Groups[1].Value) : (int?)null;
                }
                table.Fields.Add(field);
            }

            foreach (Table table in tables.Values.Where(t => t.Fields.Count(f => f.IsPrimaryKey) > 1))
            {
                foreach (Field field in table.Fields.Where(f => f.IsPrimaryKey))
                {
                    field.IsPrimaryKey = false;
                    field.IsCompositeKey = true;
                }
            }

            foreach (Field key in tables.Values.Select(t => t.PrimaryKey).Where(k => k != null))
            {
                key.Unique = true;
            }

            foreach (object[] row in Query(connection, _provider.ForeignKeysSql))
            {
                Field field = tables[(string)row[0]].Fields.First(f => f.ColumnName == (string)row[1]);
                field.ForeignKeyTable = tables[(string)row[2]];
                field.ForeignKeyDeleteAction = ParseAction((string)row[3]);
                field.ForeignKeyUpdateAction = ParseAction((string)row[4]);
            }

            foreach (object[] row in Query(connection, _provider.IndexesSql))
            {
                Table table = tables[(string)row[0]];
                Index index = table.Indexes.FirstOrDefault(i => i.IndexName == (string)row[1]);
                if (index == null)
                {
                    table.Indexes.Add(index = new Index { IndexName = (string)row[1], IsUnique = Flag(row[3]) });
                }
                index.IndexColumns.Add(new IndexColumn { ColumnName = (string)row[2], IsAscending = !Flag(row[4]) });
                index.IsColumnIndex = index.IndexColumns.Count == 1;
            }

            return tables.Values.ToList();
        }

        /// <summary>
        /// CREATE TABLE for each missing table, ADD for each missing column, CREATE INDEX for each
        /// missing index.
        /// </summary>
        private List<string> UpgradeStatements(DbConnection connection, List<Table> tables)
        {
            List<Table> live = ReadTables(connection);
            var statements = new List<string>();
            foreach (Table table in ParentsFirst(tables))
            {
                Table existing = live.FirstOrDefault(t => string.Equals(t.TableName, table.TableName, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                {
                    statements.AddRange(CreateTableSql(table));
                    continue;
                }

                statements.AddRange(table.Fields
                    .Where(f => !existing.Fields.Any(e => string.Equals(e.ColumnName, f.ColumnName, StringComparison.OrdinalIgnoreCase)))
                    .Select(f => $"ALTER TABLE {Quote(table.TableName)} ADD {ColumnSql(f)}"));
                statements.AddRange(table.Indexes
                    .Where(i => !existing.Indexes.Any(e => string.Equals(e.IndexName, i.IndexName, StringComparison.OrdinalIgnoreCase)))
                    .Select(i => IndexSql(table, i)));
            }
            return statements;
        }

        #endregion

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
