// Stands in for Xamarin.Forms' FormsAppCompatActivity: the activity that shows a Xamarin.Forms
// Application; here on the text screen, until its input ends.
using System;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        /// <summary>Shows the application on the text screen and returns when the screen closes
        /// (end of input, `quit`, back at the root page, or a crash, which is thrown on).</summary>
        protected void LoadApplication(Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            TextScreen.Run(this, application);
        }

        /// <summary>Back goes to the top page first; only when nobody handles it does the activity close.</summary>
        public override void OnBackPressed()
        {
            if (TextScreen.Current?.SendBackToPages() == true) return;
            base.OnBackPressed();
        }
    }
}
