using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Tortalia.EasyDatabaseCreatorLogic
{
    /// <summary>
    /// Names the folder, under the user's local application data, where settings are kept.
    /// </summary>
    public class SettingsConfig
    {
        public string CompanyName { get; set; }
        public string ProjectName { get; set; }
    }

    /// <summary>
    /// Reads and writes named settings by section, kept in Settings.json beside Keywords.csv.
    /// </summary>
    public class SettingsLogic
    {
        private readonly string _filePath;

        public SettingsLogic(SettingsConfig config)
        {
            _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), config.CompanyName, config.ProjectName, "Settings.json");
        }

        /// <summary>
        /// The value, or null when it was never saved.
        /// </summary>
        public string GetSetting(string section, string key)
        {
            return Load().TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value) ? value : null;
        }

        public void SaveSetting(string section, string key, string value)
        {
            var settings = Load();
            if (!settings.ContainsKey(section))
            {
                settings.Add(section, new Dictionary<string, string>());
            }

            settings[section][key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        private Dictionary<string, Dictionary<string, string>> Load()
        {
            return File.Exists(_filePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(_filePath))
                : new Dictionary<string, Dictionary<string, string>>();
        }
    }
}
