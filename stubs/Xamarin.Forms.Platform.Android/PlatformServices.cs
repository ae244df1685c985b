// Stands in for the Android renderer's platform services: what Xamarin.Forms asks of the device
// (main thread, timers, named font sizes, hashes, screen info, animation ticks, system styles,
// Application.Properties storage, the browser that opens an address).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public AndroidPlatformServices(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light in this stub, whatever the setting; on a real device Android reports
        /// whether the user chose the dark or light theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);
        public Ticker CreateTicker() => new LoopTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// A fixed 100 by 40 for any view and any constraints, which are ignored; the real Android
        /// renderer measures the native control against the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 40));
        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();
        /// <summary>The device's browser: prints the address once it has fetched it, with what came back.</summary>
        public void OpenUriAction(Uri uri) => Task.Run(async () =>
        {
            string result;
            try
            {
                using var client = new HttpClient();
                using var response = await client.GetAsync(uri).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                result = response.IsSuccessStatusCode ? $"{body.Length} bytes, {response.Content.Headers.ContentType}" : $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                result = "not fetched: " + e.Message;
            }
            TextScreen.Notice($"!! OPEN {uri.AbsoluteUri}: {result}");
        });
        public void QuitApplication() => TextScreen.Current?.Close();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return targetElementType == typeof(Button) ? 14 : 16;
            }
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }
    }

    /// <summary>Animation frames: a phone with animations off; every frame moves 10 s ahead, so an
    /// animation ends on its next frame.</summary>
    sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        bool enabled, scheduled;

        public LoopTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer()
        {
            enabled = true;
            if (scheduled) return;
            scheduled = true;
            loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (enabled) SendSignals(10_000);
                return scheduled = enabled;
            }, system: true);
        }

        protected override void DisableTimer() => enabled = false;
    }

    sealed class PhoneInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed numbers that never change, not even on rotation, whereas Android reads them from
        /// the device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(411, 891);
        public override double ScalingFactor => 2.625;
    }

    /// <summary>The device's own styles (Device.Styles keys) that Application puts under its resources.</summary>
    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            void Add(string key, double size) =>
                dictionary[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return dictionary;
        }
    }

    /// <summary>Application.Properties, kept for the life of the process (as a phone keeps them across
    /// restarts of the app).</summary>
    public sealed class PropertiesDeserializer : IDeserializer
    {
        static readonly Dictionary<string, object> saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (saved) return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (saved)
            {
                saved.Clear();
                foreach (var pair in properties) saved[pair.Key] = pair.Value;
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's private storage, a folder under the temp directory.</summary>
    sealed class FolderStorage : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "melronex-isolated-storage");

        static string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // The parent folder is created on every open, which isolated storage does not do;
            // there, a missing folder makes the open fail.
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
