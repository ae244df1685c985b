using System;
using System.IO;
using Android.App;
using Xamarin.Forms.Platform.Android;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MelroNex.Tests
{
    /// <summary>
    /// Starts the app as the device does (MainActivity through the launcher), types the lines on
    /// the text screen and returns what it printed. Each phone has its own empty storage.
    /// </summary>
    public static class Telefono
    {
        public static string Dati { get; private set; }

        public static void Nuovo()
        {
            Dati = Path.Combine(Path.GetTempPath(), "melronex-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MELRONEX_DATA", Dati);
        }

        public static string Usa(params string[] righe)
        {
            if (Dati == null)
                Nuovo();
            var uscita = new StringWriter();
            TextScreen.In = new StringReader(string.Join("\n", righe) + "\n");
            TextScreen.Out = uscita;
            Launcher.Start(typeof(MelroNex.Droid.MainActivity).Assembly);
            return uscita.ToString();
        }
    }
}
