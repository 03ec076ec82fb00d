using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using System.Data;
using System;
using Tortalia.EasyDatabaseCreatorLogic.Views;

namespace Tortalia.EasyDatabaseCreatorLogic.Models
{
    /// <summary>
    /// Default option values, which also implement IOptionsView so the options screen can edit them
    /// directly.
    /// </summary>
    public class Options : IOptionsView
    {
        /// <summary>
        /// Every default is set here, so a new instance is always usable without further setup.
        /// </summary>
        public Options()
        {
            PluralTableNames = true;
            ColumnNamingConvention = NamingConvention.Pascal;
            TableNamingConvention = NamingConvention.Pascal;
            // This default must stay consistent with PrimaryKeyConvention below, which uses the
            // same table-name-plus-Id pattern.
            PrimaryKeyType = PrimaryKeyType.TableNameIdPrimaryKeyType;
            AutomaticallyCreatePrimaryKey = true;
            AutomaticallyCreateForeignKey = true;
            // Pattern text for the key name; for a table named Customer it reads as CustomerId.
            PrimaryKeyConvention = "TableNameId";
            // A 32-bit integer key, so key values range up to 2,147,483,647.
            PrimaryKeyDatabaseType = DbType.Int32;
            // Restrict is the default for both update and delete, so changes to a referenced row
            // are refused rather than cascaded.
            DefaultUpdateForeignKeyAction = KellermanSoftware.NetDataAccessLayer.ForeignKeyAction.Restrict;
            DefaultDeleteForeignKeyAction = KellermanSoftware.NetDataAccessLayer.ForeignKeyAction.Restrict;

        }

        #region Properties            

        /// <summary>
        /// Plural table names
        /// </summary>       
        public bool PluralTableNames { get; set; }

        /// <summary>
        /// Table Naming Convention
        /// </summary>       
        public NamingConvention TableNamingConvention { get; set; }

        /// <summary>
        /// Column Naming Convention
        /// </summary>       
        public NamingConvention ColumnNamingConvention { get; set; }

        /// <summary>
        /// Default name of primary key field
        /// </summary>       
        public string PrimaryKeyConvention { get; set; }

        /// <summary>
        /// How the primary key is calculated
        /// </summary>
        public PrimaryKeyType PrimaryKeyType { get; set; }

        /// <summary>
        /// Type of primary key
        /// </summary>        
        public DbType PrimaryKeyDatabaseType { get; set; }        

        /// <summary>
        /// If the database design should automatically add an 
        /// identity column to all tables
        /// </summary>
        public bool AutomaticallyCreatePrimaryKey { get; set; }

        /// <summary>
        /// Automatically create a foreign key field if the relationship is missing
        /// </summary>
        public bool AutomaticallyCreateForeignKey { get; set; }
        

        /// <summary>
        /// Default on update action
        /// </summary>
        public ForeignKeyAction DefaultUpdateForeignKeyAction { get; set; }

        /// <summary>
        /// Default on delete action
        /// </summary>
        public ForeignKeyAction DefaultDeleteForeignKeyAction { get; set; }

        #endregion
    }
}
