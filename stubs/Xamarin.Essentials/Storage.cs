// Stand-in for the device side of the Xamarin.Essentials package: Preferences, SecureStorage and
// FileSystem. Values live in memory for the process, so they survive the host's restart.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        public static bool ContainsKey(string key) => values.ContainsKey(key);

        public static void Clear() => values.Clear();

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue);

        public static void Set(string key, string value)
        {
            // A null string removes the key, so Get answers its default again.
            if (value == null)
                values.TryRemove(key, out _);
            else
                values[key] = value;
        }

        public static void Set(string key, bool value) => values[key] = value;

        static T Get<T>(string key, T defaultValue) =>
            values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
    }

    public static class SecureStorage
    {
        static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(values.TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            values[key] = value ?? throw new ArgumentNullException(nameof(value));
            return Task.CompletedTask;
        }
    }

    public static class FileSystem
    {
        // A fresh folder for each process, removed when the process ends.
        static readonly string appDataDirectory = CreateAppDataDirectory();

        public static string AppDataDirectory => appDataDirectory;

        static string CreateAppDataDirectory()
        {
            var path = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obroza-appdata-" + Path.GetRandomFileName())).FullName;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try { Directory.Delete(path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            };
            return path;
        }
    }
}
