/*
 * Builds licensed instances of the data-access helper and the CSV reader and writer, so callers
 * such as the keyword logic never set license values themselves.
 */
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.CsvReports;

namespace Tortalia.EasyDatabaseCreatorLogic
{
    internal static class LibraryFactory
    {
        /// <summary>
        /// Each call returns a new object, so no helper, reader or writer is shared between
        /// callers.
        /// </summary>
        public static DataHelper GetDataHelper(BaseDatabaseProvider provider)
        {
            var helper = new DataHelper(provider);
            helper.UserName = "YOUR_LICENSE_USER_NAME";
            helper.LicenseKey = "YOUR_LICENSE_KEY";

            return helper;
        }

        public static CsvReader GetCsvReader()
        {
            var reader = new CsvReader("Easy Database Creator 2019", "YOUR_CSV_LICENSE_KEY");
            return reader;
        }

        public static CsvWriter GetCsvWriter()
        {
            var writer = new CsvWriter("Easy Database Creator 2019", "YOUR_CSV_LICENSE_KEY");
            return writer;
        }
    }
}
