using Tortalia.EasyDatabaseCreatorLogic.Models;
using KellermanSoftware.CsvReports;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Tortalia.EasyDatabaseCreatorLogic
{
    /// <summary>
    /// Function to read/write the keywords
    /// </summary>
    public class KeywordLogic
    {
        /// <summary>
        /// Lazily filled by LoadKeywords; kept sorted longest keyword first so find/replace matches
        /// the longest name before its shorter prefixes.
        /// </summary>
        private List<KeywordItem> _keywordList;
        private string _folder;
        private string _keywordFile;
        // Guards the list while a background write enumerates it, and keeps the writes apart.
        private readonly object _writeLock = new object();

        public KeywordLogic()
        {
            // Same folder OptionsPresenter writes Options.json to, under the user's local
            // application data.
            _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KellermanSoftware", "EasyDatabaseCreator");
            _keywordFile = Path.Combine(_folder, "Keywords.csv");
        }

        /// <summary>
        /// Returns a list of keywords
        /// </summary>
        /// <returns></returns>
        public List<KeywordItem> GetKeywordList()
        {
            if (_keywordList == null)
            {
                LoadKeywords();
            }

            return _keywordList;
        }

        /// <summary>
        /// Adds a column as a suggested keyword unless one with the same name already exists.
        /// </summary>
        public void SaveFieldAsKeyword(KellermanSoftware.NetDataAccessLayer.Field field)
        {
            if (field?.ColumnName == null)
            {
                return;
            }

            //Don't add duplicates
            string colName = field.ColumnName.ToLower();
            // Case-insensitive match, so "Email" is treated as a duplicate of "EMAIL".
            var matches = GetKeywordList().Any(o => o.Keyword.ToLower() == colName);
            if (matches)
            {
                return;
            }

            var item = new KeywordItem
            {
                Keyword = field.ColumnName,
                Type = field.DatabaseTypeString,
            };

            // A null or zero length leaves Length unset rather than storing "0".
            if (field.Length.HasValue)
            {
                if (field.Length.Value > 0)
                {
                    item.Length = field.Length.Value.ToString();
                }
            }

            // The new item is appended, not inserted by length, so the longest-first order only
            // holds again after the next LoadKeywords.
            lock (_writeLock)
            {
                _keywordList.Add(item);
            }

            // Written on a background task so the caller is not blocked; the task is not awaited,
            // so a write failure goes unobserved.
            Task.Factory.StartNew(() => SaveKeywordList());
        }

        /// <summary>
        /// Replaces the in-memory list with the caller's list and writes it to Keywords.csv.
        /// </summary>
        public void SaveKeywordList(List<KeywordItem> keywords)
        {
            _keywordList = keywords;

            SaveKeywordList();
        }

        private void SaveKeywordList()
        {
            lock (_writeLock)
            {
                LibraryFactory.GetCsvWriter().ClassListToCsvFile(_keywordList, _keywordFile);
            }
        }

        public void LoadKeywords()
        {
            if (!Directory.Exists(_folder))
            {
                Directory.CreateDirectory(_folder);
            }

            // On first run the bundled Keywords resource is copied out, so later edits persist in
            // the user's file.
            if (!File.Exists(_keywordFile))
            {
                File.WriteAllText(_keywordFile, Properties.Resources.Keywords);
            }

            var text = File.ReadAllText(_keywordFile);

            var reader = LibraryFactory.GetCsvReader();

            _keywordList = reader.CsvStringToObjectList<KeywordItem>(text);

            //Sort with longest first, so when we find/replace columns we find the longest versions first
            _keywordList = _keywordList.OrderByDescending(o => o.Keyword.Length).ToList();
        }
    }
}
