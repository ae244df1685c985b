using Xamarin.Essentials;

namespace MelroNex.Helpers
{
    /// <summary>
    /// The app's settings, kept in the device's preferences.
    /// </summary>
    public static class Settings
    {
        public static string NomeBarbiere
        {
            get => Preferences.Get(nameof(NomeBarbiere), string.Empty);
            set => Preferences.Set(nameof(NomeBarbiere), value);
        }

        public static string PayPalID
        {
            get => Preferences.Get(nameof(PayPalID), string.Empty);
            set => Preferences.Set(nameof(PayPalID), value);
        }

        public static int NumeroRichiestePassword
        {
            get => Preferences.Get(nameof(NumeroRichiestePassword), 0);
            set => Preferences.Set(nameof(NumeroRichiestePassword), value);
        }
    }
}
