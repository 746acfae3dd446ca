// Stand-in for Plugin.Settings (CrossSettings.Current / ISettings): a real store. Values are kept as text
// in settings.json in the app's data folder (Ixdavo.Stubs.PhoneDevice.DataDir, by default Environment
// Personal), written on every change, so they survive restarts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using Ixdavo.Stubs;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);

        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, DateTime value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>Settings kept in {DataDir}/settings.json.</summary>
    public class FileSettings : ISettings
    {
        public const string FileName = "settings.json";

        private static readonly JsonSerializerOptions WriteOptions =
            new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly object _lock = new object();

        /// <summary>Where the settings file is.</summary>
        public static string DefaultPath => Path.Combine(PhoneDevice.DataDir, FileName);

        // Read from the file each time, so a file changed or removed between runs is always seen.
        private static Dictionary<string, string> Values(string path)
        {
            if (!File.Exists(path)) return new Dictionary<string, string>();
            try
            {
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                       ?? new Dictionary<string, string>();
            }
            catch (JsonException)
            {
                // A damaged file counts as empty; the next write replaces it.
                return new Dictionary<string, string>();
            }
        }

        private string Read(string key)
        {
            lock (_lock)
            {
                return Values(DefaultPath).TryGetValue(key, out var text) ? text : null;
            }
        }

        /// <summary>
        /// Each write reads the whole file, sets one key and writes the file again through a .tmp
        /// file moved over it. The plugin instead writes one entry to the platform's preference
        /// store (SharedPreferences on Android, NSUserDefaults on iOS).
        /// </summary>
        private bool Write(string key, string text)
        {
            lock (_lock)
            {
                var path = DefaultPath;
                var values = Values(path);
                values[key] = text;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temp = path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(values, WriteOptions));
                File.Move(temp, path, true);
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue) =>
            Read(key) ?? defaultValue;

        public long GetValueOrDefault(string key, long defaultValue) =>
            long.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public DateTime GetValueOrDefault(string key, DateTime defaultValue) =>
            DateTime.TryParse(Read(key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value) ? value : defaultValue;

        public bool AddOrUpdateValue(string key, string value) =>
            Write(key, value);

        public bool AddOrUpdateValue(string key, long value) =>
            Write(key, value.ToString(CultureInfo.InvariantCulture));

        public bool AddOrUpdateValue(string key, DateTime value) =>
            Write(key, value.ToString("o", CultureInfo.InvariantCulture));
    }
}
