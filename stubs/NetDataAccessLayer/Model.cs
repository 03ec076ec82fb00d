// Stand-in for KellermanSoftware.NetDataAccessLayer, which no registry serves: the schema model that
// this project designs. Object links and derived members are not written to a project file.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using Newtonsoft.Json;

namespace KellermanSoftware.NetDataAccessLayer
{
    public enum ForeignKeyAction
    {
        NoAction,
        Restrict,
        Cascade,
        SetNull,
        SetDefault
    }

    public class Table
    {
        public string TableName { get; set; }
        public List<Field> Fields { get; set; } = new List<Field>();
        public List<Index> Indexes { get; set; } = new List<Index>();
        public int DependencyOrder { get; set; }
        public bool MappingFromDatabase { get; set; }

        [JsonIgnore]
        public Field PrimaryKey => Fields.FirstOrDefault(o => o.IsPrimaryKey);

        [JsonIgnore]
        public string Singular => TableName == null ? null : Pluralization.MakeSingular(TableName);

        public void ResetPrimaryKey()
        {
            foreach (Field field in Fields)
            {
                field.IsPrimaryKey = false;
                field.IsCompositeKey = false;
            }
        }
    }

    public class Field
    {
        public Field()
        {
            AllowDbNull = true;
        }

        public Field(Table table, string columnName, DbType databaseType) : this()
        {
            Table = table;
            ColumnName = columnName;
            DatabaseType = databaseType;
        }

        public Field(Table table, string columnName, DbType databaseType, int length) : this(table, columnName, databaseType)
        {
            Length = length;
        }

        public string ColumnName { get; set; }
        public DbType? DatabaseType { get; set; }
        public int? Length { get; set; }
        public bool AllowDbNull { get; set; }
        public bool Unique { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsCompositeKey { get; set; }
        public PrimaryKeyType KeyType { get; set; }
        public bool IsLongText { get; set; }
        public bool IsMaintenanceField { get; set; }
        public ForeignKeyAction? ForeignKeyUpdateAction { get; set; }
        public ForeignKeyAction? ForeignKeyDeleteAction { get; set; }

        [JsonIgnore]
        public Table Table { get; set; }

        private Table _foreignKeyTable;
        private string _foreignKeyTableString;

        /// <summary>
        /// The parent table; its name is kept in ForeignKeyTableString for the project file.
        /// </summary>
        [JsonIgnore]
        public Table ForeignKeyTable
        {
            get => _foreignKeyTable;
            set
            {
                _foreignKeyTable = value;
                _foreignKeyTableString = value?.TableName;
            }
        }

        public string ForeignKeyTableString
        {
            get => _foreignKeyTable?.TableName ?? _foreignKeyTableString;
            set => _foreignKeyTableString = value;
        }

        [JsonIgnore]
        public bool IsIndexed => Table != null && Table.Indexes.Any(i => i.IndexColumns.Any(c => c.ColumnName == ColumnName));

        [JsonIgnore]
        public string DatabaseTypeString => DatabaseType?.ToString();
    }

    public class Index
    {
        public string IndexName { get; set; }
        public List<IndexColumn> IndexColumns { get; set; } = new List<IndexColumn>();
        public bool IsColumnIndex { get; set; }
        public bool IsUnique { get; set; }
    }

    public class IndexColumn
    {
        public string ColumnName { get; set; }
        public bool IsAscending { get; set; }
    }
}

namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    public enum PrimaryKeyType
    {
        Identity,
        Assign,
        Sequence,
        TableNameIdPrimaryKeyType
    }
}
