/*
 * Tests drive the app through a simulated phone: each test seeds a client and a shop in local
 * storage, then replays tap, type, back, ok, wait and screen commands with Telefono.Usa. They
 * check the returned screen text, the current page and its view model. The numbers in "tap N" and
 * "type N" refer to the bracketed indices printed in that screen text, e.g. "[37] • Esci" is
 * reached by "tap 37". Rete scopes injected network failures to a using block, so the retry and
 * empty-result paths can be checked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Views;
using Xamarin.Forms;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// The other pages (price list, a service's photos, rewards, gallery, notices, chat, messages,
    /// feedback, about, the notifications prompt), against the shop's server stand-in and azurite
    /// (stubs/backend/start).
    /// </summary>
    public class AltrePagineTests
    {
        /// <summary>
        /// Telefono.Nuovo runs first so the IDs, GUID and shop name are written into a fresh phone
        /// and not into one left by an earlier test.
        /// </summary>
        private static async Task ClienteNelSalone(int id_clienteNeutro, int id_cliente, int id_barbiere, string guid, string nome)
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(id_clienteNeutro);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(id_cliente);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(id_barbiere);
            await ScriviLeggiDatiLocali.ScriviGUID_Barbiere(guid);
            Settings.NomeBarbiere = nome;
        }

        /// <summary>
        /// No client is seeded here, so the price list is reached from the login page; the last
        /// "back" must land on FirstPage again.
        /// </summary>
        [Fact]
        public void ListinoDalLoginPerCategoriaEPerPrezzoPoiTornaAlLogin()
        {
            Telefono.Nuovo();

            // From the login page, one tap opens the price list and two more change its grouping
            // and order; "back" returns to the login page.
            string schermo = Telefono.Usa("tap 13", "tap 8", "tap 4", "back");

            Assert.Contains("== ListinoPrestazioni (ListinoPrestazioniViewModel) ==", schermo);
            Assert.Contains("     Barberia Da Nino", schermo);
            Assert.Contains("[6]    • Barba | Barba | 20 minuti | 12 | .00", schermo);
            Assert.Contains("[6]    • Shampoo e piega | Capelli | 15 minuti | 8 | .00", schermo);
            Assert.Contains("[9]    • Taglio e barba | Capelli e barba | 45 minuti | 27 | .00", schermo);
            // Application.Current.MainPage is a NavigationPage, so CurrentPage is the page on top
            // of the navigation stack.
            Assert.IsType<FirstPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task ListinoDiUnSaloneSenzaListinoEVuoto()
        {
            // Shop 2 has no price-list entries, so the page shows its empty-state text instead of
            // rows.
            await ClienteNelSalone(2, 103, 2, "893308ec-5276-491e-9d00-83e8eafaf118", "Salone Gentiluomo");

            string schermo = Telefono.Usa("tap 5");

            Assert.Contains("== ListinoPrestazioni (ListinoPrestazioniViewModel) ==", schermo);
            Assert.Contains("Questo salone non ha ancora un listino.", schermo);
        }

        [Fact]
        public async Task PrestazioneMostraDescrizioneEFotoDaAzurite()
        {
            await ClienteNelSalone(1, 101, 1, "f7185c04-832c-42b3-b96f-b10679b984f2", "Barberia Da Nino");

            // "tap 9" opens one service of the list; its photo URL has the shop GUID passed to
            // ClienteNelSalone as its folder.
            string schermo = Telefono.Usa("tap 5", "tap 9");

            Assert.Contains("== DettaglioPrestazione (DettaglioPrestazioneViewModel) ==", schermo);
            Assert.Contains("       Taglio uomo e barba nello stesso appuntamento.", schermo);
            Assert.Contains("Image https://storage.example/barbershop/f7185c04-832c-42b3-b96f-b10679b984f2/3-Foto-00.jpg", schermo);
        }

        /// <summary>
        /// The GUID shared by most tests below, which all log in to shop 1 as client 130/1300.
        /// </summary>
        private const string DaNino = "f7185c04-832c-42b3-b96f-b10679b984f2";

        [Fact]
        public async Task PremiPuntiDallePrenotazioniCatalogoEPremiRicevuti()
        {
            await ClienteNelSalone(130, 1300, 1, DaNino, "Barberia Da Nino");

            // "tap 7" opens the rewards TabbedPage, and "tap 2" and "tap 3" show its second and
            // third tabs.
            string schermo = Telefono.Usa("tap 7", "tap 2", "tap 3");

            // 117 euro of past bookings at 1 point each, less the 80 of the two rewards got
            Assert.Contains("       Punti raggiunti\n       37\n       Punti per il prossimo premio\n       50\n       Prossimo premio\n       Shampoo omaggio", schermo);
            Assert.Contains("       • Olio da barba | 30 punti\n       • Shampoo omaggio | 50 punti\n       • Barba omaggio | 100 punti", schermo);
            Assert.Contains("| Olio da barba | 30 punti", schermo);
            // Children[1] is the catalogue tab and Children[2] the rewards already received; each
            // is read through its BindingContext.
            var tabs = (TabbedPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
            var premi = ((ViewModels.MieiPremiViewModel)tabs.Children[2].BindingContext).ListaPremiCliente;
            // Of the two rewards received, the first is still to be handed over and the second has
            // been delivered.
            Assert.Equal(new[] { false, true }, premi.Select(p => p.Consegnato));
            Assert.Equal(new[] { true, false, false, false }, ((ViewModels.ElencoPremiViewModel)tabs.Children[1].BindingContext).ListaPremi.Select(p => p.Raggiunto));
        }

        [Fact]
        public async Task GalleriaMostraLeFotoDelSaloneDaAzurite()
        {
            await ClienteNelSalone(130, 1300, 1, DaNino, "Barberia Da Nino");

            // "tap 1" opens the home menu and "tap 27" the gallery.
            string schermo = Telefono.Usa("tap 1", "tap 27");

            Assert.Contains("== Galleria (GalleriaViewModel) ==", schermo);
            Assert.Contains("     • Image https://storage.example/barbershop/f7185c04-832c-42b3-b96f-b10679b984f2/Foto-00.jpg\n     • Image https://storage.example/barbershop/f7185c04-832c-42b3-b96f-b10679b984f2/Foto-01.jpg", schermo);
        }

        [Fact]
        public async Task GalleriaSenzaConnessioneMostraLeFotoTrovate()
        {
            await ClienteNelSalone(130, 1300, 1, DaNino, "Barberia Da Nino");

            // the storage stops answering after the first photo
            string schermo;
            // Ten Caduta failures are set for requests matching "Foto-01.jpg". The 30-second wait
            // lets any retries and timeouts run out before "screen" prints the page again.
            using (new Rete("Foto-01.jpg", Enumerable.Repeat<Func<Exception>>(Rete.Caduta, 10).ToArray()))
                schermo = Telefono.Usa("tap 1", "tap 27", "wait 30000", "screen");

            Assert.Contains("     • Image https://storage.example/barbershop/f7185c04-832c-42b3-b96f-b10679b984f2/Foto-00.jpg", schermo);
            Assert.DoesNotContain("Foto-01.jpg", schermo);
            // The loading indicator must be closed even though the second photo never loaded.
            Assert.False(((Acr.UserDialogs.UserDialogsImpl)Acr.UserDialogs.UserDialogs.Instance).IsLoading);
        }

        [Fact]
        public async Task BachecaEChatMostranoLePagineDelSalone()
        {
            await ClienteNelSalone(130, 1300, 1, DaNino, "Barberia Da Nino");

            // "tap 12" opens the notices page (a WebView), "back" returns, and "tap 14" opens the
            // chat.
            string schermo = Telefono.Usa("tap 12", "back", "tap 14");

            Assert.Contains("     WebView\n       Chiusura per ferie\n       Il salone resta chiuso dal 10 al 20 agosto.", schermo);
            Assert.Contains("== ChatBot (ChatBotViewModel) ==", schermo);
            Assert.Contains("         Serve la prenotazione?", schermo);
            Assert.Contains("         Per altro chiamaci al +39 02 8901234 o scrivi a info@barberiadanino.example.", schermo);
        }

        [Fact]
        public async Task MessaggioApertoVieneMostratoESegnatoLetto()
        {
            await ClienteNelSalone(130, 1300, 1, DaNino, "Barberia Da Nino");

            // "tap 18" opens the messages, "tap 4" opens one of them as an alert, and "ok" closes
            // it.
            string schermo = Telefono.Usa("tap 18", "tap 4", "ok");

            Assert.Contains("| Olio da barba pronto | Il tuo premio Olio da barba ti aspetta in salone", schermo);
            Assert.Contains("!! ALERT Olio da barba pronto: Il tuo premio Olio da barba ti aspetta in salone: ritiralo al prossimo appuntamento. [OK]", schermo);
            var messaggi = ((ViewModels.ProfiloMessaggiViewModel)((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext).ListaDaVisualizzare;
            // Only the opened message (13001) is marked as read; message 13000 stays unread.
            Assert.True(messaggi.Single(m => m.ID == 13001).Letto);
            Assert.False(messaggi.Single(m => m.ID == 13000).Letto);
        }

        [Fact]
        public async Task SuggerimentoVuotoNonPartePoiProblemaInviatoConIlSuoTipo()
        {
            await ClienteNelSalone(130, 1300, 1, DaNino, "Barberia Da Nino");

            // The first "tap 7" sends an empty suggestion, which must not go out. "tap 4" switches
            // the form to a problem report, which is then typed and sent.
            string schermo = Telefono.Usa("tap 1", "tap 34", "tap 7", "tap 4", "type 6 Non vedo le foto", "tap 7", "ok");

            Assert.Contains("       Segnalaci un problema", schermo);
            // Splitting on "!! ALERT" and skipping the text before the first one counts the
            // alerts, so this checks that the empty send showed none.
            Assert.Single(schermo.Split("!! ALERT").Skip(1));
            Assert.Contains("!! ALERT Invio Problema: Grazie, il testo è stato inviato. [OK]", schermo);
            // After the report is sent and its alert dismissed, the app is back on the home page.
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task SuggerimentoInviatoAncheSeLaConnessioneCadeUnaVolta()
        {
            await ClienteNelSalone(130, 1300, 1, DaNino, "Barberia Da Nino");

            string schermo;
            // One dropped connection on the send call still ends in a single success alert, so the
            // call is tried again.
            using (new Rete("InviaSuggerimento", Rete.Caduta))
                schermo = Telefono.Usa("tap 1", "tap 34", "type 6 La porta cigola", "tap 7", "ok");

            Assert.Single(schermo.Split("!! ALERT").Skip(1));
            Assert.Contains("!! ALERT Invio Suggerimento: Grazie, il testo è stato inviato. [OK]", schermo);
        }

        [Fact]
        public async Task AboutApreSitoSocialEIlTapSullaVersioneEsce()
        {
            await ClienteNelSalone(130, 1300, 1, DaNino, "Barberia Da Nino");

            // The first three taps after the About page opens launch the website and the two
            // social links; "tap 4", the version line, logs out to the login page.
            string schermo = Telefono.Usa("tap 1", "tap 35", "tap 5", "tap 6", "tap 7", "tap 4");

            Assert.Contains("[4]    ver 1.0 (1)", schermo);
            Assert.Contains("       • Xamarin.Forms | MIT", schermo);
            Assert.Contains("!! OPEN https://www.melronex.example/", schermo);
            Assert.Contains("!! OPEN https://www.facebook.com/melronex", schermo);
            Assert.Contains("!! OPEN https://www.instagram.com/melronex", schermo);
            Assert.IsType<FirstPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task NotificheSpenteIlPromptCompareUnaVolta()
        {
            await ClienteNelSalone(130, 1300, 1, DaNino, "Barberia Da Nino");
            // The variable is process-wide, so it is cleared in finally; otherwise later tests
            // would also start with notifications off.
            Environment.SetEnvironmentVariable("MELRONEX_NOTIFICHE", "off");
            try
            {
                // The first run opens on the notifications prompt; its "tap 1" asks for the app's
                // system settings page.
                string primo = Telefono.Usa("tap 1");
                // Usa with no commands only prints the current screen: now the home page, so the
                // prompt is not shown a second time.
                string secondo = Telefono.Usa();

                Assert.StartsWith("== PopUpAttivaNotifiche (PopUpAttivaNotificheViewModel) ==", primo);
                Assert.Contains("!! SETTINGS it.melronex.app", primo);
                Assert.StartsWith("== MainPage (MainPageViewModel) ==", secondo);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MELRONEX_NOTIFICHE", null);
            }
        }
    }
}
