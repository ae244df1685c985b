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

        /// <summary>Minutes before the appointment of the reminder notification.</summary>
        public static int NMinutiAvviso
        {
            get => Preferences.Get(nameof(NMinutiAvviso), 60);
            set => Preferences.Set(nameof(NMinutiAvviso), value);
        }

        /// <summary>Minutes before the appointment of the calendar event's first reminder.</summary>
        public static int NMinutiPrimoAvvisoCalendario
        {
            get => Preferences.Get(nameof(NMinutiPrimoAvvisoCalendario), 60);
            set => Preferences.Set(nameof(NMinutiPrimoAvvisoCalendario), value);
        }

        /// <summary>Minutes before the appointment of the calendar event's second reminder.</summary>
        public static int NMinutiSecondoAvvisoCalendario
        {
            get => Preferences.Get(nameof(NMinutiSecondoAvvisoCalendario), 1440);
            set => Preferences.Set(nameof(NMinutiSecondoAvvisoCalendario), value);
        }

        /// <summary>The device calendar the last appointment was written in.</summary>
        public static string NomeCalendario
        {
            get => Preferences.Get(nameof(NomeCalendario), string.Empty);
            set => Preferences.Set(nameof(NomeCalendario), value);
        }

        /// <summary>
        /// The PayPal id and shop name as they were when the app started.
        /// </summary>
        public static string PayPalIDInPartenza
        {
            get => Preferences.Get(nameof(PayPalIDInPartenza), string.Empty);
            set => Preferences.Set(nameof(PayPalIDInPartenza), value);
        }

        public static string NomeBarbiereInPartenza
        {
            get => Preferences.Get(nameof(NomeBarbiereInPartenza), string.Empty);
            set => Preferences.Set(nameof(NomeBarbiereInPartenza), value);
        }

        public static int NumeroRichiestePassword
        {
            get => Preferences.Get(nameof(NumeroRichiestePassword), 0);
            set => Preferences.Set(nameof(NumeroRichiestePassword), value);
        }
    }
}
