// Device stand-in for Xamarin.Essentials' Preferences, written from this app's callers (the
// persistence services under Services/): Get and Set for string and bool, Remove, ContainsKey.
// The values live in one JSON file, preferences.json in the app-data folder, read at each call
// and written at each change, so they survive a restart as on a phone.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object Gate = new object();

        public static bool ContainsKey(string key)
        {
            lock (Gate)
                return Load().ContainsKey(key);
        }

        public static void Remove(string key)
        {
            lock (Gate)
            {
                var values = Load();
                if (values.Remove(key))
                    Save(values);
            }
        }

        /// <summary>The stored string, or defaultValue when the key is missing or holds another type.</summary>
        public static string Get(string key, string defaultValue) => Read(key, JTokenType.String, defaultValue);

        /// <summary>The stored bool, or defaultValue when the key is missing or holds another type.</summary>
        public static bool Get(string key, bool defaultValue) => Read(key, JTokenType.Boolean, defaultValue);

        /// <summary>Stores a string; a null value removes the key.</summary>
        public static void Set(string key, string value)
        {
            if (value == null)
                Remove(key);
            else
                Write(key, new JValue(value));
        }

        public static void Set(string key, bool value) => Write(key, new JValue(value));

        static T Read<T>(string key, JTokenType type, T defaultValue)
        {
            lock (Gate)
            {
                var token = Load()[key];
                return token != null && token.Type == type ? token.Value<T>() : defaultValue;
            }
        }

        static void Write(string key, JToken value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
        }

        static string FilePath => Path.Combine(FileSystem.AppDataFolder, "preferences.json");

        static JObject Load()
        {
            var path = FilePath;
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        static void Save(JObject values)
        {
            // Written beside the file and then swapped in, so a crash never leaves half a file.
            var path = FilePath;
            var temporary = path + ".tmp";
            File.WriteAllText(temporary, values.ToString(Formatting.Indented));
            if (File.Exists(path))
                File.Replace(temporary, path, null);
            else
                File.Move(temporary, path);
        }
    }
}
