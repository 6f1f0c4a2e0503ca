// Stand-in for Xamarin.Essentials FileSystem, Preferences and SecureStorage: the app data folder is
// SMARTCHECK_DATA (default ~/.smartcheck); preferences and secure values are kept in JSON files there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => AndroidHost.Phone.DataFolder;
    }

    /// <summary>A string dictionary kept in one JSON file of the app data folder.</summary>
    sealed class FileStore
    {
        readonly string name;
        public FileStore(string name) { this.name = name; }
        // in shared_prefs/ as on Android, apart from the files the app keeps (and clears) in its folder
        string Path => System.IO.Path.Combine(Directory.CreateDirectory(System.IO.Path.Combine(FileSystem.AppDataDirectory, "shared_prefs")).FullName, name);

        public Dictionary<string, string> Load() =>
            File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) : new Dictionary<string, string>();

        public void Change(Action<Dictionary<string, string>> change)
        {
            lock (this) { var all = Load(); change(all); File.WriteAllText(Path, JsonSerializer.Serialize(all)); }
        }

        public string Get(string key) { lock (this) return Load().TryGetValue(key, out var v) ? v : null; }
    }

    public static class Preferences
    {
        static readonly FileStore store = new FileStore("preferences.json");
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static bool ContainsKey(string key) => store.Get(key) != null;
        public static void Remove(string key) => store.Change(d => d.Remove(key));
        public static void Clear() => store.Change(d => d.Clear());

        public static string Get(string key, string defaultValue) => store.Get(key) ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => store.Get(key) is string v ? bool.Parse(v) : defaultValue;
        public static int Get(string key, int defaultValue) => store.Get(key) is string v ? int.Parse(v, inv) : defaultValue;
        public static long Get(string key, long defaultValue) => store.Get(key) is string v ? long.Parse(v, inv) : defaultValue;
        public static double Get(string key, double defaultValue) => store.Get(key) is string v ? double.Parse(v, inv) : defaultValue;
        public static DateTime Get(string key, DateTime defaultValue) => store.Get(key) is string v ? DateTime.FromBinary(long.Parse(v, inv)) : defaultValue;

        public static void Set(string key, string value) { if (value == null) Remove(key); else store.Change(d => d[key] = value); }
        public static void Set(string key, bool value) => Set(key, value.ToString());
        public static void Set(string key, int value) => Set(key, value.ToString(inv));
        public static void Set(string key, long value) => Set(key, value.ToString(inv));
        public static void Set(string key, double value) => Set(key, value.ToString("R", inv));
        public static void Set(string key, DateTime value) => Set(key, value.ToBinary().ToString(inv));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept as plain JSON text in the app folder with no encryption, where the
        /// library encrypts them with the Android Keystore.
        /// </summary>
        static readonly FileStore store = new FileStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));
        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            store.Change(d => d[key] = value);
            return Task.CompletedTask;
        }
        public static bool Remove(string key) { bool removed = false; store.Change(d => removed = d.Remove(key)); return removed; }
        public static void RemoveAll() => store.Change(d => d.Clear());
    }
}
