/*
 * Starts the Android app: the activity sets up Xamarin.Forms, then hands the shared App an
 * initializer that adds the Android-only services to its Prism container.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using MelroNex.Models;
using Prism;
using Prism.Ioc;

namespace MelroNex.Droid
{
    /// <summary>
    /// The app runs in portrait only, and these ConfigurationChanges stop the activity from being
    /// recreated when the screen size, orientation or UI mode changes.
    /// </summary>
    [Activity(Label = "MelroNex", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait,
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Forms.Init must run before LoadApplication, because App builds Forms pages.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App(new AndroidInitializer()));
        }
    }

    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The whole app shares one GoogleManager instance.
            containerRegistry.RegisterSingleton<IGoogleManager, GoogleManager>();
        }
    }
}
