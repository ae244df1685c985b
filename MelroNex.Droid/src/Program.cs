// Stands in for Android's launcher: starts the activity marked MainLauncher, as tapping the app's icon does.
namespace MelroNex.Droid
{
    public static class Program
    {
        public static void Main() => Android.App.Launcher.Start(typeof(Program).Assembly);
    }
}
