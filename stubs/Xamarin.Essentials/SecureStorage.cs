// Stand-in for Xamarin.Essentials' SecureStorage (package Xamarin.Essentials): the phone's
// keychain. Here the pairs are kept in the JSON file "securestorage.json" in the device folder
// (see DeviceFolder: the setting DEVICE_DATA_DIR, or else "dalvetra-device" under the user's local
// application data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private const string FileName = "securestorage.json";

        private static readonly object fileLock = new object();

        private static string FilePath
        {
            get { return Path.Combine(DeviceFolder.Path, FileName); }
        }

        public static Task<string> GetAsync(string key)
        {
            CheckKey(key);
            lock (fileLock)
            {
                string value;
                return Task.FromResult(Load().TryGetValue(key, out value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            CheckKey(key);
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            lock (fileLock)
            {
                var pairs = Load();
                pairs[key] = value;
                Save(pairs);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            CheckKey(key);
            lock (fileLock)
            {
                var pairs = Load();
                if (!pairs.Remove(key))
                {
                    return false;
                }
                Save(pairs);
                return true;
            }
        }

        public static void RemoveAll()
        {
            lock (fileLock)
            {
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }
        }

        private static void CheckKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
        }

        private static Dictionary<string, string> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }

            var text = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(text))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(text)
                ?? new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> pairs)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // Written beside the file and then moved over it, so a crash never leaves half a file.
            var temporary = path + ".tmp";
            var options = new JsonSerializerOptions { WriteIndented = true };
            // The pairs are written as plain JSON text, whereas Essentials encrypts stored values
            // through the platform keychain or keystore.
            File.WriteAllText(temporary, JsonSerializer.Serialize(pairs, options));
            File.Move(temporary, path, true);
        }
    }
}
