// Stand-in for KellermanSoftware.NetDataAccessLayer.Providers, which no registry serves: each provider
// gives only what differs in its SQL from the common form in BaseDatabaseProvider.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using MySqlConnector;
using Npgsql;

namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    public class SqlServerProvider : BaseDatabaseProvider
    {
        public override string FriendlyProviderName => "SQL Server";
        protected internal override string OpenQuote => "[";
        protected internal override string CloseQuote => "]";
        protected override string LongTextType => "NVARCHAR(MAX)";
        protected internal override string AutoNumberType(string type) => type + " IDENTITY(1,1)";

        protected internal override string ForeignKeyActionSql(ForeignKeyAction action, bool onDelete)
        {
            return action == ForeignKeyAction.Restrict ? "NO ACTION" : base.ForeignKeyActionSql(action, onDelete);
        }

        protected override void DefineTypes(Dictionary<DbType, string> types)
        {
            types[DbType.String] = "NVARCHAR";
            types[DbType.StringFixedLength] = "NCHAR";
            types[DbType.Binary] = "VARBINARY(MAX)";
            types[DbType.Boolean] = "BIT";
            types[DbType.Byte] = "TINYINT";
            types[DbType.Currency] = "MONEY";
            types[DbType.DateTime] = "DATETIME";
            types[DbType.DateTime2] = "DATETIME2";
            types[DbType.DateTimeOffset] = "DATETIMEOFFSET";
            types[DbType.Double] = "FLOAT";
            types[DbType.Int32] = "INT";
            types[DbType.Guid] = "UNIQUEIDENTIFIER";
            types[DbType.Xml] = "XML";
        }
    }

    public class VistaDb5Net40Provider : SqlServerProvider
    {
        public override string FriendlyProviderName => "VistaDB Version 5";
        public override bool IsFileBasedDatabase => true;
        protected override string[] ServerKeys => new string[0];
        protected override string[] DatabaseKeys => new[] { "Data Source" };
        protected override string LongTextType => "NTEXT";

        protected override void DefineTypes(Dictionary<DbType, string> types)
        {
            base.DefineTypes(types);
            types[DbType.Binary] = "VARBINARY";
            types.Remove(DbType.Xml);
        }
    }

    public class VistaDb6Provider : VistaDb5Net40Provider
    {
        public override string FriendlyProviderName => "VistaDB Version 6";
    }

    public class OracleManagedDataAccessProvider : BaseDatabaseProvider
    {
        public override string FriendlyProviderName => "Oracle";
        protected override string LongTextType => "NCLOB";

        /// <summary>
        /// Oracle has ON DELETE CASCADE and ON DELETE SET NULL only.
        /// </summary>
        protected internal override string ForeignKeyActionSql(ForeignKeyAction action, bool onDelete)
        {
            return onDelete && (action == ForeignKeyAction.Cascade || action == ForeignKeyAction.SetNull)
                ? base.ForeignKeyActionSql(action, true) : null;
        }

        protected override void DefineTypes(Dictionary<DbType, string> types)
        {
            types[DbType.AnsiString] = "VARCHAR2";
            types[DbType.String] = "NVARCHAR2";
            types[DbType.StringFixedLength] = "NCHAR";
            types[DbType.Boolean] = "NUMBER(1)";
            types[DbType.Byte] = "NUMBER(3)";
            types[DbType.Int16] = "NUMBER(5)";
            types[DbType.Int32] = "NUMBER(10)";
            types[DbType.Int64] = "NUMBER(19)";
            types[DbType.Double] = "BINARY_DOUBLE";
            types[DbType.Single] = "BINARY_FLOAT";
            types[DbType.Guid] = "RAW(16)";
            types[DbType.Xml] = "XMLTYPE";
            types.Remove(DbType.Time);
        }
    }

    public class FirebirdProvider : BaseDatabaseProvider
    {
        public override string FriendlyProviderName => "Firebird";
        protected override string LongTextType => "BLOB SUB_TYPE TEXT";

        protected internal override string ForeignKeyActionSql(ForeignKeyAction action, bool onDelete)
        {
            return action == ForeignKeyAction.Restrict ? "NO ACTION" : base.ForeignKeyActionSql(action, onDelete);
        }

        protected override void DefineTypes(Dictionary<DbType, string> types)
        {
            types[DbType.Binary] = "BLOB SUB_TYPE BINARY";
            types[DbType.Single] = "FLOAT";
            types[DbType.Guid] = "CHAR(16) CHARACTER SET OCTETS";
        }
    }

    public class MsAccessProvider : BaseDatabaseProvider
    {
        public override string FriendlyProviderName => "MS Access";
        public override bool IsFileBasedDatabase => true;
        protected override string[] ServerKeys => new string[0];
        protected override string[] DatabaseKeys => new[] { "Data Source" };
        protected internal override string OpenQuote => "[";
        protected internal override string CloseQuote => "]";
        protected override string LongTextType => "MEMO";
        protected internal override string AutoNumberType(string type) => "COUNTER";

        /// <summary>
        /// Access DDL has no referential action clauses.
        /// </summary>
        protected internal override string ForeignKeyActionSql(ForeignKeyAction action, bool onDelete) => null;

        protected override void DefineTypes(Dictionary<DbType, string> types)
        {
            types[DbType.Binary] = "LONGBINARY";
            types[DbType.Boolean] = "BIT";
            types[DbType.Byte] = "BYTE";
            types[DbType.Currency] = "CURRENCY";
            types[DbType.Date] = "DATETIME";
            types[DbType.DateTime] = "DATETIME";
            types[DbType.DateTime2] = "DATETIME";
            types[DbType.Time] = "DATETIME";
            types[DbType.Double] = "DOUBLE";
            types[DbType.Guid] = "GUID";
            types.Remove(DbType.Int64);
            types.Remove(DbType.DateTimeOffset);
        }
    }

    public class MySqlProvider : BaseDatabaseProvider
    {
        public override string FriendlyProviderName => "MySQL";

        protected internal override DbConnection CreateConnection(string connectionString) => new MySqlConnection(connectionString);

        /// <summary>
        /// Creates the database through a connection to the server without one.
        /// </summary>
        protected internal override void CreateDatabaseIfMissing()
        {
            var builder = new MySqlConnectionStringBuilder(ConnectionString);
            string database = builder.Database;
            builder.Database = string.Empty;
            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                new MySqlCommand($"CREATE DATABASE IF NOT EXISTS {OpenQuote}{database}{CloseQuote}", connection).ExecuteNonQuery();
            }
        }

        protected internal override string ColumnsSql => @"SELECT c.TABLE_NAME, c.COLUMN_NAME, c.COLUMN_TYPE, c.CHARACTER_MAXIMUM_LENGTH, c.IS_NULLABLE = 'YES',
  COALESCE(k.ORDINAL_POSITION, 0), c.EXTRA LIKE '%auto_increment%',
  EXISTS (SELECT 1 FROM information_schema.STATISTICS s WHERE s.TABLE_SCHEMA = c.TABLE_SCHEMA AND s.TABLE_NAME = c.TABLE_NAME AND s.INDEX_NAME = c.COLUMN_NAME AND s.NON_UNIQUE = 0)
FROM information_schema.COLUMNS c
JOIN information_schema.TABLES t ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME AND t.TABLE_TYPE = 'BASE TABLE'
LEFT JOIN information_schema.KEY_COLUMN_USAGE k ON k.TABLE_SCHEMA = c.TABLE_SCHEMA AND k.TABLE_NAME = c.TABLE_NAME AND k.COLUMN_NAME = c.COLUMN_NAME AND k.CONSTRAINT_NAME = 'PRIMARY'
WHERE c.TABLE_SCHEMA = DATABASE()
ORDER BY c.TABLE_NAME, c.ORDINAL_POSITION";

        protected internal override string ForeignKeysSql => @"SELECT k.TABLE_NAME, k.COLUMN_NAME, k.REFERENCED_TABLE_NAME, r.DELETE_RULE, r.UPDATE_RULE
FROM information_schema.KEY_COLUMN_USAGE k
JOIN information_schema.REFERENTIAL_CONSTRAINTS r ON r.CONSTRAINT_SCHEMA = k.CONSTRAINT_SCHEMA AND r.CONSTRAINT_NAME = k.CONSTRAINT_NAME AND r.TABLE_NAME = k.TABLE_NAME
WHERE k.TABLE_SCHEMA = DATABASE() AND k.REFERENCED_TABLE_NAME IS NOT NULL";

        /// <summary>
        /// A UNIQUE column and a foreign key each make an index named after them; those are left out.
        /// </summary>
        protected internal override string IndexesSql => @"SELECT TABLE_NAME, INDEX_NAME, COLUMN_NAME, NON_UNIQUE = 0, COLLATION = 'D'
FROM information_schema.STATISTICS
WHERE TABLE_SCHEMA = DATABASE() AND INDEX_NAME <> 'PRIMARY' AND NOT (NON_UNIQUE = 0 AND INDEX_NAME = COLUMN_NAME)
  AND INDEX_NAME NOT IN (SELECT CONSTRAINT_NAME FROM information_schema.REFERENTIAL_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE())
ORDER BY TABLE_NAME, INDEX_NAME, SEQ_IN_INDEX";
        protected internal override string OpenQuote => "`";
        protected internal override string CloseQuote => "`";
        protected override string LongTextType => "LONGTEXT";
        protected internal override string AutoNumberType(string type) => type + " AUTO_INCREMENT";

        protected override void DefineTypes(Dictionary<DbType, string> types)
        {
            types[DbType.Binary] = "LONGBLOB";
            types[DbType.Boolean] = "TINYINT(1)";
            types[DbType.Byte] = "TINYINT UNSIGNED";
            types[DbType.SByte] = "TINYINT";
            types[DbType.UInt16] = "SMALLINT UNSIGNED";
            types[DbType.UInt32] = "INT UNSIGNED";
            types[DbType.UInt64] = "BIGINT UNSIGNED";
            types[DbType.Int32] = "INT";
            types[DbType.DateTime] = "DATETIME";
            types[DbType.DateTime2] = "DATETIME(6)";
            types[DbType.Double] = "DOUBLE";
            types[DbType.Single] = "FLOAT";
            types.Remove(DbType.DateTimeOffset);
        }
    }

    public class PostgreSqlProvider : BaseDatabaseProvider
    {
        public override string FriendlyProviderName => "PostgreSQL";

        protected internal override DbConnection CreateConnection(string connectionString) => new NpgsqlConnection(connectionString);

        /// <summary>
        /// Creates the database through the server's own default database.
        /// </summary>
        protected internal override void CreateDatabaseIfMissing()
        {
            var builder = new NpgsqlConnectionStringBuilder(ConnectionString);
            string database = builder.Database;
            builder.Database = "postgres";
            using (var connection = new NpgsqlConnection(builder.ConnectionString))
            {
                connection.Open();
                var exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", connection);
                exists.Parameters.AddWithValue("name", database);
                if (exists.ExecuteScalar() == null)
                {
                    new NpgsqlCommand($"CREATE DATABASE {OpenQuote}{database}{CloseQuote}", connection).ExecuteNonQuery();
                }
            }
        }

        protected internal override string ColumnsSql => @"SELECT t.relname, a.attname, ty.typname,
  CASE WHEN ty.typname IN ('varchar', 'bpchar') AND a.atttypmod > 4 THEN a.atttypmod - 4 END,
  NOT a.attnotnull, COALESCE(array_position(pk.conkey, a.attnum), 0),
  a.attidentity <> '' OR COALESCE(pg_get_expr(d.adbin, d.adrelid), '') LIKE 'nextval%',
  EXISTS (SELECT 1 FROM pg_constraint u WHERE u.conrelid = t.oid AND u.contype = 'u' AND u.conkey = ARRAY[a.attnum])
FROM pg_class t
JOIN pg_attribute a ON a.attrelid = t.oid AND a.attnum > 0 AND NOT a.attisdropped
JOIN pg_type ty ON ty.oid = a.atttypid
LEFT JOIN pg_constraint pk ON pk.conrelid = t.oid AND pk.contype = 'p'
LEFT JOIN pg_attrdef d ON d.adrelid = t.oid AND d.adnum = a.attnum
WHERE t.relkind = 'r' AND t.relnamespace = current_schema()::regnamespace
ORDER BY t.relname, a.attnum";

        protected internal override string ForeignKeysSql => @"SELECT t.relname, a.attname, r.relname,
  CASE c.confdeltype WHEN 'r' THEN 'RESTRICT' WHEN 'c' THEN 'CASCADE' WHEN 'n' THEN 'SET NULL' WHEN 'd' THEN 'SET DEFAULT' ELSE 'NO ACTION' END,
  CASE c.confupdtype WHEN 'r' THEN 'RESTRICT' WHEN 'c' THEN 'CASCADE' WHEN 'n' THEN 'SET NULL' WHEN 'd' THEN 'SET DEFAULT' ELSE 'NO ACTION' END
FROM pg_constraint c
JOIN pg_class t ON t.oid = c.conrelid
JOIN pg_class r ON r.oid = c.confrelid
JOIN pg_attribute a ON a.attrelid = c.conrelid AND a.attnum = c.conkey[1]
WHERE c.contype = 'f' AND t.relnamespace = current_schema()::regnamespace";

        protected internal override string IndexesSql => @"SELECT t.relname, i.relname, a.attname, x.indisunique, (x.indoption[k.n - 1] & 1) = 1
FROM pg_index x
JOIN pg_class i ON i.oid = x.indexrelid
JOIN pg_class t ON t.oid = x.indrelid
CROSS JOIN LATERAL unnest(x.indkey::int2[]) WITH ORDINALITY AS k(attnum, n)
JOIN pg_attribute a ON a.attrelid = t.oid AND a.attnum = k.attnum
WHERE t.relnamespace = current_schema()::regnamespace
  AND NOT EXISTS (SELECT 1 FROM pg_constraint c WHERE c.conindid = x.indexrelid)
ORDER BY t.relname, i.relname, k.n";

        /// <summary>
        /// PostgreSQL's own type names, as its catalog gives them back.
        /// </summary>
        protected override void DefineTypes(Dictionary<DbType, string> types)
        {
            types[DbType.StringFixedLength] = "BPCHAR";
            types[DbType.AnsiStringFixedLength] = "BPCHAR";
            types[DbType.Binary] = "BYTEA";
            types[DbType.Boolean] = "BOOL";
            types[DbType.Byte] = "INT2";
            types[DbType.Int16] = "INT2";
            types[DbType.Int32] = "INT4";
            types[DbType.Int64] = "INT8";
            types[DbType.Currency] = "NUMERIC(19, 4)";
            types[DbType.Decimal] = "NUMERIC(18, 2)";
            types[DbType.Double] = "FLOAT8";
            types[DbType.Single] = "FLOAT4";
            types[DbType.DateTimeOffset] = "TIMESTAMPTZ";
            types[DbType.Guid] = "UUID";
            types[DbType.Xml] = "XML";
        }
    }

    public class SqLiteProvider : BaseDatabaseProvider
    {
        public override string FriendlyProviderName => "SqLite";
        public override bool IsFileBasedDatabase => true;
        protected override string[] ServerKeys => new string[0];
        protected override string[] DatabaseKeys => new[] { "Data Source" };

        /// <summary>
        /// Opening the connection makes the database file.
        /// </summary>
        protected internal override DbConnection CreateConnection(string connectionString) => new SqliteConnection(connectionString);

        protected internal override string ColumnsSql => @"SELECT m.name, p.name, p.type, NULL, NOT p.""notnull"", p.pk,
  p.pk > 0 AND m.sql LIKE '%AUTOINCREMENT%',
  EXISTS (SELECT 1 FROM pragma_index_list(m.name) u WHERE u.origin = 'u'
    AND (SELECT group_concat(name) FROM pragma_index_info(u.name)) = p.name)
FROM sqlite_master m JOIN pragma_table_info(m.name) p
WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite_%'
ORDER BY m.name, p.cid";

        protected internal override string ForeignKeysSql => @"SELECT m.name, f.""from"", f.""table"", f.on_delete, f.on_update
FROM sqlite_master m JOIN pragma_foreign_key_list(m.name) f
WHERE m.type = 'table'";

        protected internal override string IndexesSql => @"SELECT m.name, i.name, c.name, i.""unique"", c.""desc""
FROM sqlite_master m JOIN pragma_index_list(m.name) i JOIN pragma_index_xinfo(i.name) c
WHERE m.type = 'table' AND i.origin = 'c' AND c.key = 1
ORDER BY m.name, i.name, c.seqno";

        /// <summary>
        /// SQLite numbers only a column declared INTEGER PRIMARY KEY.
        /// </summary>
        protected internal override string AutoNumberType(string type) => "INTEGER PRIMARY KEY AUTOINCREMENT";

        protected override void DefineTypes(Dictionary<DbType, string> types)
        {
            types[DbType.DateTime] = "DATETIME";
            types[DbType.DateTime2] = "DATETIME";
            types[DbType.Double] = "DOUBLE";
            types[DbType.Guid] = "GUID";
        }
    }
}
