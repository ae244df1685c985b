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
        static readonly string Outbox = Path.Combine(Path.GetDirectoryName(typeof(AccountTests).Assembly.Location), "../../../../../stubs/backend/outbox.log");

        [Fact]
        public void AccediConCellulareEPassword()
        {
            Telefono.Nuovo();
            string schermo = Telefono.Usa("type 2 3331234567", "type 3 000000", "tap 4", "ok", "type 3 482913", "tap 4");

            Assert.Contains("!! ALERT Cellulare non valido: Il numero di cellulare o la password non sono validi.", schermo);
            Assert.Equal(1, App.ID_ClienteNeutro);
            Assert.Equal("Marco", App.Nome);
        }

        [Fact]
        public void AccediConNumeroTroppoCorto()
        {
            Telefono.Nuovo();
            App.ID_ClienteNeutro = 0;
            string schermo = Telefono.Usa("type 2 33312", "type 3 482913", "tap 4", "ok");

            Assert.Contains("!! ALERT Cellulare non valido:", schermo);
            Assert.Equal(0, App.ID_ClienteNeutro);
        }

        [Fact]
        public void AccediConTouchIDDopoIlPrimoAccesso()
        {
            Telefono.Nuovo();
            Telefono.Usa("type 2 3472345678", "type 3 135790", "tap 4");
            App.ID_ClienteNeutro = 0;

            string schermo = Telefono.Usa("tap 6", "sì");

            Assert.Contains("[6]  Button \"TouchID\"", schermo);
            Assert.Equal(2, App.ID_ClienteNeutro);
        }

        [Fact]
        public void RegistratiConPrefissoEPoiAccedi()
        {
            Telefono.Nuovo();
            string numero = "34" + System.DateTime.Now.ToString("HHmmssff");
            string schermo = Telefono.Usa("tap 6", "tap 1", "type 2 Malta", "tap 3", "type 2 " + numero, "type 7 Anna", "type 8 Verdi", "check 9", "check 10", "tap 12", "ok");

            Assert.Contains("== DialogPrefissi (DialogPrefissiViewModel) ==", schermo);
            Assert.Equal("+356", App.PrefissoNCellulare);
            Assert.Equal("Anna", App.Nome);
            string sms = File.ReadAllLines(Outbox).Last(riga => riga.Contains(numero));
            string password = sms.Substring(sms.Length - 6);

            Telefono.Nuovo();
            App.ID_ClienteNeutro = 0;
            Telefono.Usa("tap 1", "type 2 Malta", "tap 3", "type 2 " + numero, "type 3 " + password, "tap 4");
            Assert.True(App.ID_ClienteNeutro > 4);
        }

        [Fact]
        public void RegistrazioneSenzaCondizioniGenerali()
        {
            Telefono.Nuovo();
            string schermo = Telefono.Usa("tap 6", "type 2 3409998877", "type 7 Anna", "type 8 Verdi", "tap 12", "ok");

            Assert.Contains("!! ALERT Condizioni generali: Per registrarti accetta le condizioni generali.", schermo);
        }

        [Fact]
        public void AccediConFacebookAppleEGoogle()
        {
            Telefono.Nuovo();
            App.ID_ClienteNeutro = 0;
            Telefono.Usa("tap 7", "Francesca Romano", "Francesca", "Romano", "francesca.romano@example.com", "10158822334455667", "");
            Assert.Equal(4, App.ID_ClienteNeutro);

            App.ID_ClienteNeutro = 0;
            Telefono.Usa("tap 8", "001234.5f2c9e7a1b3d4c6e8f0a2b4c6d8e0f12.1042", "", "", "", "");
            Assert.Equal(4, App.ID_ClienteNeutro);

            App.ID_ClienteNeutro = 0;
            Telefono.Usa("tap 9", "giulia.bianchi@example.com", "", "135790");
            Assert.Equal(2, App.ID_ClienteNeutro);
        }

        [Fact]
        public void FacebookSconosciutoApreLaRegistrazioneCompilata()
        {
            Telefono.Nuovo();
            string schermo = Telefono.Usa("tap 7", "Paolo Neri", "Paolo", "Neri", "paolo.neri@example.com", "1234", "");

            Assert.Contains("[7]  Entry \"Nome\": Paolo", schermo);
            Assert.Contains("Entry \"Email\": paolo.neri@example.com", schermo);
        }

        [Fact]
        public void RecuperaPassword()
        {
            Telefono.Nuovo();
            string schermo = Telefono.Usa("tap 5", "ok", "type 2 3331234567", "tap 5", "marco.rossi@example.com", "ok");

            Assert.Contains("!! ALERT Recupero password: Inserisci il numero di cellulare.", schermo);
            Assert.Contains("!! ALERT Recupero password: Ti abbiamo inviato la password per email.", schermo);
        }

        [Fact]
        public void LeggiCondizioniGeneraliEPrivacy()
        {
            Telefono.Nuovo();
            string schermo = Telefono.Usa("tap 10", "tap 1", "tap 11");

            Assert.Contains("== CondizioniGenerali (CondizioniGeneraliViewModel) ==", schermo);
            Assert.Contains("== Privacy (PrivacyViewModel) ==", schermo);
            Assert.Contains("I tuoi dati (nome, cognome, cellulare, email)", schermo);
        }
    }
}
