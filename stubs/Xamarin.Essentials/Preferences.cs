// Stand-in for Xamarin.Essentials.Preferences: the values live in a JSON file under the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        static Dictionary<string, string> Load() =>
            File.Exists(StorePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(StorePath)) : new Dictionary<string, string>();

        static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (gate)
                return Load().TryGetValue(key, out var text) ? parse(text) : defaultValue;
        }

        static void Write(string key, string text)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = text;
                File.WriteAllText(StorePath, JsonConvert.SerializeObject(values));
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, t => t);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, t => int.Parse(t, CultureInfo.InvariantCulture));
        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue, t => DateTime.FromBinary(long.Parse(t, CultureInfo.InvariantCulture)));

        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value.ToString());
        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }
}
