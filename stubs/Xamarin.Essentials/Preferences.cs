// Stands in for Xamarin.Essentials.Preferences: the device's key/value settings, kept in preferences.json in the app's
// data folder (see FileSystem).
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only the overloads without a shared container name exist here, unlike Xamarin.Essentials,
    /// which also has each one with a sharedName argument.
    /// </summary>
    public static class Preferences
    {
        private static readonly JsonFileStore Store = new JsonFileStore("preferences.json");
        private static CultureInfo Invariant => CultureInfo.InvariantCulture;

        public static bool ContainsKey(string key) => Store.Use(v => v.ContainsKey(key), false);

        public static void Remove(string key) => Store.Use(v => v.Remove(key), true);

        public static void Clear() => Store.Use(v => { v.Clear(); return true; }, true);

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Read(key), out var v) ? v : defaultValue;

        public static int Get(string key, int defaultValue)
            => int.TryParse(Read(key), NumberStyles.Integer, Invariant, out var v) ? v : defaultValue;

        public static long Get(string key, long defaultValue)
            => long.TryParse(Read(key), NumberStyles.Integer, Invariant, out var v) ? v : defaultValue;

        public static double Get(string key, double defaultValue)
            => double.TryParse(Read(key), NumberStyles.Float, Invariant, out var v) ? v : defaultValue;

        public static float Get(string key, float defaultValue)
            => float.TryParse(Read(key), NumberStyles.Float, Invariant, out var v) ? v : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue)
            => long.TryParse(Read(key), NumberStyles.Integer, Invariant, out var v) ? DateTime.FromBinary(v) : defaultValue;

        /// <summary>Setting a null string removes the key, as on the device.</summary>
        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value.ToString());

        public static void Set(string key, int value) => Write(key, value.ToString(Invariant));

        public static void Set(string key, long value) => Write(key, value.ToString(Invariant));

        public static void Set(string key, double value) => Write(key, value.ToString("R", Invariant));

        public static void Set(string key, float value) => Write(key, value.ToString("R", Invariant));

        public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString(Invariant));

        private static string Read(string key) => Store.Use(v => v.TryGetValue(key, out var value) ? value : null, false);

        private static void Write(string key, string value)
            => Store.Use(v => { if (value == null) v.Remove(key); else v[key] = value; return true; }, true);
    }
}
