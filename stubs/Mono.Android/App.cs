// Stands in for Android.App: Activity, the [Activity] manifest attribute, and the launcher that
// starts the app's main activity as Android does when its icon is tapped.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
    }

    public class Activity : Context
    {
        /// <summary>True once Finish() was called: the screen closes.</summary>
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>The hardware back key; unhandled, it closes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish() => IsFinishing = true;

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }

    public static class Launcher
    {
        /// <summary>Creates the [Activity(MainLauncher = true)] class of the assembly and calls its
        /// OnCreate(null); returns when the activity's screen is closed.</summary>
        public static void Start(Assembly appAssembly)
        {
            var types = appAssembly.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true).ToList();
            if (types.Count != 1)
                throw new InvalidOperationException($"{appAssembly.GetName().Name} needs exactly one [Activity(MainLauncher = true)] activity, found {types.Count}");
            var context = SynchronizationContext.Current;   // the app's main loop replaces it while it runs
            try
            {
                var activity = (Activity)Activator.CreateInstance(types[0], nonPublic: true);
                activity.PerformCreate(null);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
