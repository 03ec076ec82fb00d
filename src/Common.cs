/*
 * Saves a reference-type object to an XML file with XmlSerializer and reads one back; each method
 * opens and closes its own file.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Tortalia.EasyDatabaseCreatorLogic
{
    public static class Common
    {
        /// <summary>
        /// FileMode.Create overwrites any existing file, but a missing folder throws instead of
        /// being created.
        /// </summary>
        public static void SerializeToXml<T>(T value, string filePath) where T : class
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                XmlSerializer formatter = new XmlSerializer(typeof(T));

                formatter.Serialize(fs, value);
            }
        }

        public static T DeserializeFromXml<T>(string filePath) where T : class
        {
            // With DTDs prohibited, a DOCTYPE makes reading throw, and the null resolver keeps
            // external references from being loaded.
            using (var reader = new StreamReader(filePath))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                return (T)deserializer.Deserialize(xmlReader);
            }
        }
    }
}
