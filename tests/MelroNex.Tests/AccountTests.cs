/*
 * Tests the login page's account flows end to end: each test resets the phone with Telefono.Nuovo,
 * feeds Telefono.Usa a list of commands, then checks the returned screen text, the App fields it
 * sets and, for sent passwords, the backend's outbox file. App's fields outlive a test, so several
 * tests zero App.ID_ClienteNeutro before acting; an ID assertion then proves a login happened in
 * that test. The backend keeps its state across tests in a run, and it empties the outbox when it
 * starts.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// The account jobs on the login page, against the shop's server stand-in (stubs/backend/start).
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Five levels up from the test assembly's folder to the repository root, then the
        /// backend's default outbox file (written next to seed.json).
        /// </summary>
        static readonly string Outbox = Path.Combine(Path.GetDirectoryName(typeof(AccountTests).Assembly.Location), "../../../../../stubs/backend/outbox.log");

        [Fact]
        public void AccediConCellulareEPassword()
        {
            Telefono.Nuovo();
            // The wrong password "000000" raises the alert first; "ok" dismisses it and the retry
            // with the right password logs in as client 1.
            string schermo = Telefono.Usa("type 3 3331234567", "type 4 000000", "tap 5", "ok", "type 4 482913", "tap 5");

            Assert.Contains("!! ALERT Cellulare non valido: Il numero di cellulare o la password non sono validi.", schermo);
            Assert.Equal(1, App.ID_ClienteNeutro);
            Assert.Equal("Marco", App.Nome);
        }

        [Fact]
        public void AccediConNumeroTroppoCorto()
        {
            Telefono.Nuovo();
            // Zeroed so that the expected 0 shows the short number never reached a login.
            App.ID_ClienteNeutro = 0;
            string schermo = Telefono.Usa("type 3 33312", "type 4 482913", "tap 5", "ok");

            Assert.Contains("!! ALERT Cellulare non valido:", schermo);
            Assert.Equal(0, App.ID_ClienteNeutro);
        }

        [Fact]
        public void AccediConTouchIDDopoIlPrimoAccesso()
        {
            Telefono.Nuovo();
            Telefono.Usa("type 3 3472345678", "type 4 135790", "tap 5");
            // The first login enables TouchID; the zeroed ID shows the TouchID tap logs in again
            // as client 2.
            App.ID_ClienteNeutro = 0;

            string schermo = Telefono.Usa("tap 7", "sì");

            Assert.Contains("[7]    Button \"TouchID\"", schermo);
            Assert.Equal(2, App.ID_ClienteNeutro);
        }

        [Fact]
        public void RegistratiConPrefissoEPoiAccedi()
        {
            Telefono.Nuovo();
            // "34" plus eight time digits makes a ten-digit mobile number, e.g. 14:03:27.59 gives
            // 3414032759, so repeated runs against one server don't register the same number
            // twice.
            string numero = "34" + System.DateTime.Now.ToString("HHmmssff");
            string schermo = Telefono.Usa("tap 7", "tap 2", "type 2 Malta", "tap 3", "type 3 " + numero, "type 8 Anna", "type 9 Verdi", "check 10", "check 11", "tap 13", "ok");

            Assert.Contains("== DialogPrefissi (DialogPrefissiViewModel) ==", schermo);
            Assert.Equal("+356", App.PrefissoNCellulare);
            Assert.Equal("Anna", App.Nome);
            string sms = File.ReadAllLines(Outbox).Last(riga => riga.Contains(numero));
            // The password is taken as the last six characters of the newest outbox line that
            // mentions the number.
            string password = sms.Substring(sms.Length - 6);

            Telefono.Nuovo();
            App.ID_ClienteNeutro = 0;
            Telefono.Usa("tap 2", "type 2 Malta", "tap 3", "type 3 " + numero, "type 4 " + password, "tap 5");
            // Seeded clients take IDs up to 4, so a larger ID means the newly registered account
            // logged in.
            Assert.True(App.ID_ClienteNeutro > 4);
        }

        [Fact]
        public void RegistrazioneSenzaCondizioniGenerali()
        {
            Telefono.Nuovo();
            string schermo = Telefono.Usa("tap 7", "type 3 3409998877", "type 8 Anna", "type 9 Verdi", "tap 13", "ok");

            Assert.Contains("!! ALERT Condizioni generali: Per registrarti accetta le condizioni generali.", schermo);
        }

        [Fact]
        public void AccediConFacebookAppleEGoogle()
        {
            Telefono.Nuovo();
            App.ID_ClienteNeutro = 0;
            string facebook = Telefono.Usa("tap 8", "Francesca Romano", "Francesca", "Romano", "francesca.romano@example.com", "10158822334455667", "");
            Assert.Equal(4, App.ID_ClienteNeutro);
            // once logged in, the sign-in is not asked again
            Assert.Single(facebook.Split("Facebook: name").Skip(1));

            App.ID_ClienteNeutro = 0;
            string apple = Telefono.Usa("tap 9", "001234.5f2c9e7a1b3d4c6e8f0a2b4c6d8e0f12.1042", "", "", "", "");
            Assert.Equal(4, App.ID_ClienteNeutro);
            Assert.Single(apple.Split("Apple: Identificativo").Skip(1));

            App.ID_ClienteNeutro = 0;
            // The Google sign-in ends with typing the password 135790, which belongs to client 2.
            Telefono.Usa("tap 10", "giulia.bianchi@example.com", "", "135790");
            Assert.Equal(2, App.ID_ClienteNeutro);
        }

        [Fact]
        public void DopoGoogleNonRiuscitoAccedeConIlCellulare()
        {
            Telefono.Nuovo();
            App.ID_ClienteNeutro = 0;

            // Google with a mistyped e-mail, then the phone and the password
            string schermo = Telefono.Usa("tap 10", "marco.rosi@example.com", "", "482913", "ok", "type 3 3331234567", "type 4 482913", "tap 5");

            // Exactly one alert: the failed Google attempt raises it and the later phone login
            // does not.
            Assert.Single(schermo.Split("!! ALERT Cellulare non valido").Skip(1));
            Assert.Equal(1, App.ID_ClienteNeutro);
        }

        [Fact]
        public void FacebookSconosciutoApreLaRegistrazioneCompilata()
        {
            Telefono.Nuovo();
            string schermo = Telefono.Usa("tap 8", "Paolo Neri", "Paolo", "Neri", "paolo.neri@example.com", "1234", "");

            Assert.Contains("[8]    Entry \"Nome\": Paolo", schermo);
            Assert.Contains("Entry \"Email\": paolo.neri@example.com", schermo);
        }

        [Fact]
        public void RecuperaPassword()
        {
            Telefono.Nuovo();
            string schermo = Telefono.Usa("tap 6", "ok", "type 3 3331234567", "tap 6", "marco.rossi@example.com", "ok");

            Assert.Contains("!! ALERT Recupero password: Inserisci il numero di cellulare.", schermo);
            Assert.Contains("!! ALERT Recupero password: Ti abbiamo inviato la password per email.", schermo);
            // Relies on the reminder e-mail being the last line written to the outbox.
            Assert.EndsWith("EMAIL marco.rossi@example.com: la tua password è 482913", File.ReadAllLines(Outbox).Last());
        }

        [Fact]
        public void LeggiCondizioniGeneraliEPrivacy()
        {
            Telefono.Nuovo();
            string schermo = Telefono.Usa("tap 11", "tap 1", "tap 12");

            Assert.Contains("== CondizioniGenerali (CondizioniGeneraliViewModel) ==", schermo);
            Assert.Contains("== Privacy (PrivacyViewModel) ==", schermo);
            Assert.Contains("I tuoi dati (nome, cognome, cellulare, email)", schermo);
        }
    }
}
