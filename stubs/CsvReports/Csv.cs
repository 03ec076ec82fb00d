// Stand-in for KellermanSoftware.CsvReports, which no registry serves: reading and writing go to CsvHelper.
// The product name and licence key are held as given; nothing checks them.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace KellermanSoftware.CsvReports
{
    public class CsvReader
    {
        private readonly string _productName;
        private readonly string _licenseKey;

        public CsvReader(string productName, string licenseKey)
        {
            _productName = productName;
            _licenseKey = licenseKey;
        }

        /// <summary>
        /// Reads CSV text with a header row of property names.
        /// </summary>
        public List<T> CsvStringToObjectList<T>(string text)
        {
            var config = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture) { MissingFieldFound = null, HeaderValidated = null };
            using (var reader = new StringReader(text))
            using (var csv = new CsvHelper.CsvReader(reader, config))
            {
                return csv.GetRecords<T>().ToList();
            }
        }
    }

    public class CsvWriter
    {
        private readonly string _productName;
        private readonly string _licenseKey;

        public CsvWriter(string productName, string licenseKey)
        {
            _productName = productName;
            _licenseKey = licenseKey;
        }

        /// <summary>
        /// Writes the list to a file, with a header row of property names.
        /// </summary>
        public void ClassListToCsvFile<T>(List<T> list, string path)
        {
            using (var writer = new StreamWriter(path))
            using (var csv = new CsvHelper.CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                csv.WriteRecords(list);
            }
        }
    }
}
