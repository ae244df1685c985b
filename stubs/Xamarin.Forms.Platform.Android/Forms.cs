// Stands in for Xamarin.Forms.Forms of the Android renderer: Init sets up the device for Xamarin.Forms.
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        /// <summary>Starts a new main loop on this thread (the app's main thread) and gives Xamarin.Forms
        /// its platform services; a later launch in the same process starts afresh.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            var loop = TextScreen.Prepare();
            Device.PlatformServices = new AndroidPlatformServices(loop);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.Info = new PhoneInfo();
            Ticker.SetDefault(null);
            Color.SetAccent(Color.FromHex("#FF4081"));
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            IsInitialized = true;
        }
    }
}
