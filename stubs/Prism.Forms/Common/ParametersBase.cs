// Stand-in for Prism.Common.ParametersBase (Prism.Forms), written for MelroNex: the common body of
// NavigationParameters and DialogParameters.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Common
{
    /// <summary>
    /// An ordered list of key/value pairs; keys compare ordinally (case matters). A missing key
    /// reads as null through the indexer and as default(T) through GetValue.
    /// </summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Prism's own ParametersBase also has Count, Keys, GetValues and a constructor that reads
        /// a query string; none of these exist here.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                {
                    if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return _entries.Exists(entry => string.Equals(entry.Key, key, StringComparison.Ordinal));
        }

        public T GetValue<T>(string key)
        {
            TryGetValue(key, out T value);
            return value;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default(T);
            if (!ContainsKey(key))
            {
                return false;
            }

            var stored = this[key];
            if (stored == null)
            {
                return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            }

            if (stored is T typed)
            {
                value = typed;
                return true;
            }

            try
            {
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                value = target.IsEnum
                    ? (T)Enum.Parse(target, stored.ToString())
                    : (T)Convert.ChangeType(stored, target);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
