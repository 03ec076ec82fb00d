// Stand-in for KellermanSoftware.NetDataAccessLayer, which no registry serves: writes and reads database
// schemas through the provider. UserName and LicenseKey are held as given; nothing checks them.
using System;
using System.Collections.Generic;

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

        public string GenerateTablesSql(List<Table> tables)
        {
            throw new NotImplementedException();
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
    }
}
