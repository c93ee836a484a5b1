// Stand-in for the phone's settings store behind Xamarin.Essentials: one JSON file of string values.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Each Get and Set rereads the whole JSON file, and Set writes it all back.
    /// </summary>
    class SettingsFile
    {
        readonly string _name;

        public SettingsFile(string name)
        {
            _name = name;
        }

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, _name);

        public string Get(string key)
        {
            lock (this)
                return Read().TryGetValue(key, out var value) ? value : null;
        }

        // A null value removes the key.
        public void Set(string key, string value)
        {
            lock (this)
            {
                var values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        Dictionary<string, string> Read() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();
    }
}
