// Stands in for Xamarin.Essentials.FileSystem: the app's folders live under $MELRONEX_DATA, or ~/.local/share/MelroNex
// when it is not set (read at each call, so a test can point it at its own folder).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Folder(Root);

        public static string CacheDirectory => Folder(Path.Combine(Root, "cache"));

        private static string Root
        {
            get
            {
                string data = Environment.GetEnvironmentVariable("MELRONEX_DATA");
                return string.IsNullOrEmpty(data)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "MelroNex")
                    : data;
            }
        }

        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>A string dictionary kept in one JSON file of the app's data folder (Preferences, SecureStorage).</summary>
    internal sealed class JsonFileStore
    {
        private static readonly object _lock = new object();
        private readonly string _fileName;

        public JsonFileStore(string fileName)
        {
            _fileName = fileName;
        }

        private string FilePath => Path.Combine(FileSystem.AppDataDirectory, _fileName);

        public T Use<T>(Func<Dictionary<string, string>, T> action, bool save)
        {
            lock (_lock)
            {
                string path = FilePath;
                var values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                T result = action(values);
                if (save)
                {
                    File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(values, Formatting.Indented));
                    if (File.Exists(path)) File.Delete(path);
                    File.Move(path + ".tmp", path);
                }
                return result;
            }
        }
    }
}
