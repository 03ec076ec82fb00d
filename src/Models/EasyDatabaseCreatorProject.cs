using System.Collections.Generic;
using KellermanSoftware.NetDataAccessLayer;

namespace Tortalia.EasyDatabaseCreatorLogic.Models
{    
    /// <summary>
    /// Holds the tables and provider name; both start null, since no constructor sets them.
    /// </summary>
    public class EasyDatabaseCreatorProject
    {
        /// <summary>
        /// Tables in the project
        /// </summary>
        public List<Table> Tables { get; set; }

        /// <summary>
        /// Provider like SQL Server
        /// </summary>
        public string DatabaseProvider { get; set; }
    }




}
