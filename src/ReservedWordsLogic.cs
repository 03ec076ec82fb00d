using Tortalia.EasyDatabaseCreatorLogic.Views;
using KellermanSoftware.NetDataAccessLayer;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Tortalia.EasyDatabaseCreatorLogic
{
    /// <summary>
    /// Class that tells us if a given keyword is reserved by a specific database type
    /// </summary>
    public class ReservedWordsLogic
    {
        /// <summary>
        /// Keyed by provider type name; each set holds lowercase reserved words read from an
        /// embedded resource.
        /// </summary>
        private Dictionary<string, HashSet<string>> _reservedWords = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Is the given keyword reserved by the specific/platform database we are using?
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public bool IsReservedWord(string word, IDatabaseCreatorView view)
        {
            HashSet<string> reservedWordsForThisProvider = GetReservedWordsForDatabaseProvider(view.Provider);
            word = word.ToLower();
            return reservedWordsForThisProvider.Contains(word);
        }

        /// <summary>
        /// Lazy loads the list of reserved words for the specific database provider
        /// </summary>
        /// <param name="viewProvider"></param>
        /// <returns></returns>
        private HashSet<string> GetReservedWordsForDatabaseProvider(BaseDatabaseProvider viewProvider)
        {
            string typeName = viewProvider.GetType().Name;

            //Match what we have named our resource files
            if (typeName.ToLower().Contains("vistadb"))
            {
                typeName = "VistaDbProvider";
            }

            if (typeName.Contains("Oracle"))
            {
                typeName = "OracleProvider";
            }

            //Lazy load into a HashSet that has O(1) access
            if (!_reservedWords.ContainsKey(typeName))
            {
                _reservedWords.Add(typeName, new HashSet<string>());
            }

            // An empty set is reloaded on every call, so a provider whose resource file has no
            // words is read again each time.
            if (_reservedWords[typeName].Count == 0)
            {
                // Resource name must be "<TypeName>_Reserved_Words.txt" in the ReservedWords
                // folder; a missing resource gives a null stream and StreamReader throws.
                string fileName = $"{typeName}_Reserved_Words.txt";
                _reservedWords[typeName] = ReadResourceIntoHashSet(fileName);
            }
            return _reservedWords[typeName];
        }

        private static HashSet<string> ReadResourceIntoHashSet(string fileName)
        {
            HashSet<string> wordList = new HashSet<string>();
            fileName = "Kellerman.EasyDatabaseCreatorLogic.ReservedWords." + fileName;

            var assembly = Assembly.GetExecutingAssembly();

            using (Stream resource = assembly.GetManifestResourceStream(fileName))
            {
                using (StreamReader reader = new StreamReader(resource))
                {
                    while (!reader.EndOfStream)
                    {
                        string word = reader.ReadLine();

                        // HashSet.Add already ignores duplicates; blank lines are kept as entries.
                        if (!wordList.Contains(word))
                        {
                            wordList.Add(word);
                        }
                    }
                }
            }

            return wordList;
        }
    }
}
