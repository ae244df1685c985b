// Stands in for Xamarin.Essentials.SecureStorage: the device's key store, kept in securestorage.json in the app's data
// folder (see FileSystem).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly JsonFileStore Store = new JsonFileStore("securestorage.json");

        /// <summary>The stored value, or null when there is none.</summary>
        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
            return Task.FromResult(Store.Use(v => v.TryGetValue(key, out var value) ? value : null, false));
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
            if (value == null) throw new ArgumentNullException(nameof(value));
            Store.Use(v => v[key] = value, true);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Use(v => v.Remove(key), true);

        public static void RemoveAll() => Store.Use(v => { v.Clear(); return true; }, true);
    }
}
