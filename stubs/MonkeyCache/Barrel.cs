// Stands in for MonkeyCache (IBarrel, CacheState) and MonkeyCache.FileStore (Barrel): a real cache with expiry, one JSON
// file per key under <data>/cache/<ApplicationId>/MonkeyCacheFS, where <data> is $MELRONEX_DATA or ~/.local/share/MelroNex.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MonkeyCache;
using Newtonsoft.Json;

namespace MonkeyCache
{
    [Flags]
    public enum CacheState
    {
        None = 0,
        Expired = 1,
        Active = 2
    }

    public interface IBarrel
    {
        bool AutoExpire { get; set; }
        void Add(string key, string data, TimeSpan expireIn, string eTag = null);
        void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null, JsonSerializerSettings jsonSerializationSettings = null);
        string Get(string key);
        T Get<T>(string key, JsonSerializerSettings jsonSettings = null);
        string GetETag(string key);
        DateTime? GetExpiration(string key);
        bool IsExpired(string key);
        bool Exists(string key);
        IEnumerable<string> GetKeys(CacheState state = CacheState.Active);
        void Empty(params string[] key);
        void EmptyAll();
        void EmptyExpired();
    }
}

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        private static readonly object _lock = new object();
        private static readonly JsonSerializerSettings _defaultSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        private readonly string _directory;

        /// <summary>The app's name for its cache folder; it must be set before the cache is used.</summary>
        public static string ApplicationId { get; set; }

        /// <summary>The app's cache, in the folder that ApplicationId and $MELRONEX_DATA name at each call.</summary>
        public static IBarrel Current { get; } = new Barrel(null);

        public static IBarrel Create(string cacheDirectory) => new Barrel(cacheDirectory);

        /// <summary>When true, Get returns nothing for an expired entry (by default it still returns it).</summary>
        public bool AutoExpire { get; set; }

        private Barrel(string cacheDirectory)
        {
            _directory = cacheDirectory;
        }

        private string Directory
        {
            get
            {
                string directory = _directory;
                if (directory == null)
                {
                    if (string.IsNullOrWhiteSpace(ApplicationId))
                        throw new ArgumentException("You must set an ApplicationId for MonkeyCache by using Barrel.ApplicationId.");
                    string data = Environment.GetEnvironmentVariable("MELRONEX_DATA");
                    if (string.IsNullOrEmpty(data))
                        data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "MelroNex");
                    directory = Path.Combine(data, "cache", ApplicationId, "MonkeyCacheFS");
                }
                System.IO.Directory.CreateDirectory(directory);
                return directory;
            }
        }

        private class Entry
        {
            public string Key { get; set; }
            public string Data { get; set; }
            public string ETag { get; set; }
            public DateTime ExpirationUtc { get; set; }
        }

        private string PathOf(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                return Path.Combine(Directory, string.Concat(hash.Select(b => b.ToString("x2"))) + ".json");
            }
        }

        private Entry Read(string key)
        {
            string path = PathOf(key);
            lock (_lock)
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
            }
        }

        private IEnumerable<Entry> ReadAll()
        {
            lock (_lock)
            {
                return System.IO.Directory.GetFiles(Directory, "*.json")
                    .Select(f => JsonConvert.DeserializeObject<Entry>(File.ReadAllText(f)))
                    .ToList();
            }
        }

        private void Write(string key, string data, TimeSpan expireIn, string eTag)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            var entry = new Entry { Key = key, Data = data, ETag = eTag, ExpirationUtc = DateTime.UtcNow.Add(expireIn) };
            string path = PathOf(key);
            lock (_lock) File.WriteAllText(path, JsonConvert.SerializeObject(entry));
        }

        public void Add(string key, string data, TimeSpan expireIn, string eTag = null) => Write(key, data, expireIn, eTag);

        public void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null, JsonSerializerSettings jsonSerializationSettings = null)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            Write(key, JsonConvert.SerializeObject(data, jsonSerializationSettings ?? _defaultSettings), expireIn, eTag);
        }

        public string Get(string key)
        {
            var entry = Read(key);
            return entry == null || (AutoExpire && entry.ExpirationUtc < DateTime.UtcNow) ? null : entry.Data;
        }

        public T Get<T>(string key, JsonSerializerSettings jsonSettings = null)
        {
            string data = Get(key);
            if (data == null) return default(T);
            try
            {
                return JsonConvert.DeserializeObject<T>(data, jsonSettings ?? _defaultSettings);
            }
            catch (JsonException) when (typeof(T) == typeof(string))
            {
                return (T)(object)data; // stored by Add(string, string, ...) as it was
            }
        }

        public string GetETag(string key) => Read(key)?.ETag;

        public DateTime? GetExpiration(string key) => Read(key)?.ExpirationUtc;

        /// <summary>True when the entry's time is up, or when there is no entry.</summary>
        public bool IsExpired(string key)
        {
            var entry = Read(key);
            return entry == null || entry.ExpirationUtc < DateTime.UtcNow;
        }

        public bool Exists(string key) => File.Exists(PathOf(key));

        public IEnumerable<string> GetKeys(CacheState state = CacheState.Active)
        {
            var now = DateTime.UtcNow;
            return ReadAll()
                .Where(e => (state.HasFlag(CacheState.Active) && e.ExpirationUtc >= now) || (state.HasFlag(CacheState.Expired) && e.ExpirationUtc < now))
                .Select(e => e.Key)
                .ToList();
        }

        public void Empty(params string[] key)
        {
            lock (_lock)
            {
                foreach (var k in key)
                {
                    string path = PathOf(k);
                    if (File.Exists(path)) File.Delete(path);
                }
            }
        }

        public void EmptyAll()
        {
            lock (_lock)
            {
                foreach (var file in System.IO.Directory.GetFiles(Directory, "*.json")) File.Delete(file);
            }
        }

        public void EmptyExpired() => Empty(GetKeys(CacheState.Expired).ToArray());
    }
}
