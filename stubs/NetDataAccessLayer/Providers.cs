// Stand-in for KellermanSoftware.NetDataAccessLayer.Providers, which no registry serves: each provider
// gives only what differs in its SQL from the common form in BaseDatabaseProvider.
using System.Collections.Generic;
using System.Data;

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
