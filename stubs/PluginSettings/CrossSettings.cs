// Stand-in for Xam.Plugins.Settings (CrossSettings.Current / ISettings): values persisted as a JSON file in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        private static ISettings _current;

        public static ISettings Current => _current ?? (_current = new FileSettings());
    }

    internal class FileSettings : ISettings
    {
        private readonly object _lock = new object();
        private Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Stubs.DataFolder.Path, "settings.json");

        private Dictionary<string, string> Values()
        {
            if (_values == null)
            {
                var path = FilePath;
                _values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null;
                _values = _values ?? new Dictionary<string, string>();
            }
            return _values;
        }

        /// <summary>
        /// fileName is ignored here, unlike the plugin, which uses it to pick a separate
        /// preferences store; every key shares one settings.json.
        /// </summary>
        private T Get<T>(string key, T defaultValue, string fileName)
        {
            lock (_lock)
            {
                if (Values().TryGetValue(key, out var text) && text != null)
                {
                    return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                return defaultValue;
            }
        }

        private bool Set(string key, object value, string fileName)
        {
            lock (_lock)
            {
                Values()[key] = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
                // Each write rewrites the whole settings.json, whereas the plugin keeps values in
                // the platform's own preferences store.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values, Formatting.Indented));
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, long value, string fileName = null) => Set(key, value, fileName);
    }
}
