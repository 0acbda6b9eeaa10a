// Stand-in for Xamarin.Essentials SecureStorage: key/value pairs in securestorage.json in the data
// folder ($APPTRAINER_DATA, else ~/.local/share/AppTrainer), so they survive a restart.
namespace Xamarin.Essentials
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public static class SecureStorage
    {
        private static readonly object gate = new object();

        private static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("APPTRAINER_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "AppTrainer");
                }

                return Path.Combine(folder, "securestorage.json");
            }
        }

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
            {
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
            }
        }

        /// <summary>
        /// This stub checks neither argument, where Xamarin.Essentials throws ArgumentNullException
        /// for a blank key or a null value, and it saves the pair as plain JSON text rather than in
        /// the platform's secure store.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }

            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (gate)
            {
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }
        }

        private static Dictionary<string, string> Load()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(values));
        }
    }
}
