using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using System;
using System.Data;

namespace Tortalia.EasyDatabaseCreatorLogic.Views
{
    /// <summary>
    /// Options screen contract; Options implements it, so every member added here must also be
    /// added there.
    /// </summary>
    public interface IOptionsView
    {               

        /// <summary>
        /// Plural table names
        /// </summary>       
        bool PluralTableNames { get; set; }

        /// <summary>
        /// Table Naming Convention
        /// </summary>       
        NamingConvention TableNamingConvention { get; set; }

        /// <summary>
        /// Column Naming Convention
        /// </summary>       
        NamingConvention ColumnNamingConvention { get; set; }

        /// <summary>
        /// Default name of primary key field
        /// </summary>       
        string PrimaryKeyConvention { get; set; }

        /// <summary>
        /// How the primary key is calculated
        /// </summary>
        PrimaryKeyType PrimaryKeyType { get; set; }

        /// <summary>
        /// Type of primary key
        /// </summary>        
        DbType PrimaryKeyDatabaseType { get; set; }        

        /// <summary>
        /// If the database design should automatically add an 
        /// identity column to all tables
        /// </summary>
        bool AutomaticallyCreatePrimaryKey { get; set; }

        /// <summary>
        /// Automatically create a foreign key field if the relationship is missing
        /// </summary>
        bool AutomaticallyCreateForeignKey { get; set; }
        
        
        /// <summary>
        /// Default on update action
        /// </summary>
        ForeignKeyAction DefaultUpdateForeignKeyAction { get; set; }

        /// <summary>
        /// Default on delete action
        /// </summary>
        ForeignKeyAction DefaultDeleteForeignKeyAction { get; set; }
    }
}
