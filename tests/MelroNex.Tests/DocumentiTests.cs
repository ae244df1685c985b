/*
 * Tests run the documents, orders, gift-card and subscription screens against seeded data. They
 * check list rows, search filters, empty states and how each page behaves when network calls fail.
 * Cliente writes the client's IDs and neutral GUID for shop 1 into a fresh phone; Sara is the
 * seeded client with orders, gift cards and subscriptions. Corrente and PaginaCorrente read the
 * page on top of the navigation stack and its view model, so assertions can reach state the screen
 * text does not show.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.ViewModels;
using MelroNex.Views;
using Xamarin.Forms;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// My documents, orders, gift cards and subscriptions, from the home page's menu, against the
    /// shop's server stand-in and azurite (stubs/backend/start). Sara Conti (cliente 1200 at Barberia
    /// Da Nino) has orders, gift cards and subscriptions; Paolo Greco (1201) has nothing.
    /// </summary>
    public class DocumentiTests
    {
        /// <summary>
        /// Home-page indices reused by several tests: the menu and, inside it, the orders entry.
        /// </summary>
        const string Menu = "tap 1";
        const string MieiOrdini = "tap 23";

        static async Task Cliente(int idClienteNeutro, int idCliente, string guidClienteNeutro)
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(idClienteNeutro);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(idCliente);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(1);
            await ScriviLeggiDatiLocali.ScriviGUID_Barbiere("f7185c04-832c-42b3-b96f-b10679b984f2");
            await ScriviLeggiDatiLocali.ScriviGUID_ClienteNeutro(guidClienteNeutro);
            Settings.NomeBarbiere = "Barberia Da Nino";
        }

        static Task Sara() => Cliente(120, 1200, "ad70df39-453f-43f5-bc2c-540be6259b22");

        /// <summary>
        /// The page on top of the NavigationPage stack after the commands ran.
        /// </summary>
        static Page Corrente => ((NavigationPage)Application.Current.MainPage).CurrentPage;

        [Fact]
        public async Task MieiDocumentiCartellaDocumentoESu()
        {
            await Cliente(1, 101, "391b24d7-43d8-4ee6-9777-d26ee0ee700f");

            // Opens the documents, enters the invoices folder, opens one invoice, then uses "tap
            // 1" to go back up to the root.
            string schermo = Telefono.Usa("tap 16", "tap 3", "tap 3", "tap 1");

            Assert.Contains("[3]    • Fatture", schermo);
            Assert.Contains("[4]    • Consenso privacy.pdf", schermo);
            Assert.Contains("     > Fatture", schermo);
            Assert.Contains("[4]    • Fattura 2025-0057.pdf", schermo);
            // The space in the file name is escaped as %20 in the opened URL, which is built from
            // the shop GUID, the client GUID, the folder and the file.
            Assert.Contains("!! OPEN https://storage.example/documents/f7185c04-832c-42b3-b96f-b10679b984f2/391b24d7-43d8-4ee6-9777-d26ee0ee700f/Fatture/Fattura%202025-0042.pdf: 774 bytes, application/pdf", schermo);
            // After going up from the folder, the view model's current folder is the root "/".
            Assert.Equal("/", PaginaCorrente<MieiDocumentiViewModel>().CurrentFolder);
        }

        [Fact]
        public async Task MieiDocumentiSenzaConnessioneNonSiChiude()
        {
            await Cliente(1, 101, "391b24d7-43d8-4ee6-9777-d26ee0ee700f");

            // the storage does not answer the listing
            using (new Rete("documents", Enumerable.Repeat<Func<Exception>>(Rete.Caduta, 10).ToArray()))
                Telefono.Usa("tap 16", "wait 30000");

            // The page stays open with an empty list instead of closing when the listing fails.
            Assert.IsType<MieiDocumenti>(Corrente);
            Assert.Empty(PaginaCorrente<MieiDocumentiViewModel>().ListaElementiDaVisualizzare);
        }

        [Fact]
        public async Task GiftCardCercaEBloccoCambiaIcona()
        {
            await Sara();

            // "tap 24" opens the gift cards, the typed text filters them, and "tap 4" acts on the
            // one card left.
            string schermo = Telefono.Usa(Menu, "tap 24", "type 3 comple", "tap 4");

            Assert.Contains("[6]      • Totale | 100.00 € | Utilizzato | 39.00 €", schermo);
            Assert.Contains("[7]      • Totale | 25.00 € | Utilizzato | 0.00 €", schermo);
            // After filtering, only the 25.00 € card remains, and it moves up from index 7 to
            // index 6.
            Assert.Contains("[6]      • Totale | 25.00 € | Utilizzato | 0.00 €", schermo.Substring(schermo.IndexOf("> type 3 comple")));
            var vm = PaginaCorrente<ElencoGiftCardViewModel>();
            Assert.Single(vm.ListaDaVisualizzare);
            Assert.True(vm.LockIsVisible);
        }

        [Fact]
        public async Task PrenotazioniDellaGiftCardNonLettePoiCercaESvuota()
        {
            await Sara();

            string schermo;
            // The bookings call times out once, so the alert shows. Searching and then clearing
            // the search leaves the list empty, because filtering does not load the data again.
            using (new Rete("ListaPrenotazioniGiftCardAbbonamento", Rete.Scaduta))
                schermo = Telefono.Usa(Menu, "tap 24", "tap 6", "ok", "type 3 taglio", "type 3");

            Assert.Contains("!! ALERT Elenco prenotazioni associate per carta regalo: Ci sono stati dei problemi con la creazione dell'elenco. [OK]", schermo);
            Assert.IsType<ListaPrenotazioniAssociateGiftCard>(Corrente);
            Assert.Empty(PaginaCorrente<ListaPrenotazioniAssociateGiftCardViewModel>().ListaDaVisualizzare);
        }

        [Fact]
        public async Task PrenotazioniPagateConUnaGiftCardERitorno()
        {
            await Sara();

            // The search keeps only the bookings matching "taglio", and "tap 2" returns to the
            // gift-card list, which still has its two cards.
            string schermo = Telefono.Usa(Menu, "tap 24", "tap 6", "type 3 taglio", "tap 2");

            Assert.Contains("== ListaPrenotazioniAssociateGiftCard (ListaPrenotazioniAssociateGiftCardViewModel) ==", schermo);
            Assert.Contains("         • Barba | ", schermo);
            Assert.Contains("         • Taglio e barba | ", schermo);
            Assert.DoesNotContain("• Barba | ", schermo.Substring(schermo.IndexOf("> type 3 taglio")));
            Assert.IsType<ElencoGiftCard>(Corrente);
            Assert.Equal(2, PaginaCorrente<ElencoGiftCardViewModel>().ListaDaVisualizzare.Count);
        }

        [Fact]
        public async Task AbbonamentiConGliUsiECerca()
        {
            await Sara();

            string schermo = Telefono.Usa(Menu, "tap 25", "type 3 taglio");

            Assert.Contains("[6]      • Totale | Utilizzato | Barba | 5 | 0 | ", schermo);
            Assert.Contains("[8]      • Totale | Utilizzato | Taglio uomo | 10 | 3 | ", schermo);
            // The filter keeps only the haircut subscription (10 uses, 3 used), which moves up to
            // index 6.
            Assert.Contains("[6]      • Totale | Utilizzato | Taglio uomo | 10 | 3 | ", schermo.Substring(schermo.IndexOf("> type 3 taglio")));
        }

        [Fact]
        public async Task PrenotazioniFatteConUnAbbonamentoERitorno()
        {
            await Sara();

            // "tap 8" opens the bookings of the second subscription. The expected date is 45 days
            // before today, so the seeded data moves with the current date.
            string schermo = Telefono.Usa(Menu, "tap 25", "tap 8", "back");

            Assert.Contains("== ListaPrenotazioniAssociateAbbonamento (ListaPrenotazioniAssociateAbbonamentoViewModel) ==", schermo);
            Assert.Contains($"[9]      • {DateTime.Today.AddDays(-45):dd/MM/yyyy}", schermo);
            Assert.IsType<ElencoAbbonamenti>(Corrente);
            Assert.Equal(2, PaginaCorrente<ElencoAbbonamentiViewModel>().ListaDaVisualizzare.Count);
        }

        [Fact]
        public async Task ClienteSenzaNienteVedeLeListeVuote()
        {
            // This client has no documents, orders, gift cards or subscriptions; each of the four
            // screens is opened from its menu entry and left with "back".
            await Cliente(121, 1201, "647fdbfb-ea2c-40c0-9f8a-ac793b2b09c4");

            string schermo = Telefono.Usa("tap 16", "back", Menu, MieiOrdini, "back", Menu, "tap 24", "back", Menu, "tap 25");

            string n = Environment.NewLine;
            // With no items, the documents page shows only its title, an empty path ">" and the
            // swipe hint before "back" is run.
            Assert.Contains("     Miei Documenti" + n + "     >" + n + "[2]  (swipe right)" + n + "> back", schermo);
            Assert.Contains("       Nessun ordine", schermo);
            Assert.Contains("       Nessuna carta regalo", schermo);
            Assert.Contains("       Nessun abbonamento", schermo);
        }

        /// <summary>
        /// The cast to T throws InvalidCastException if the top page is bound to another view
        /// model, which also makes the test fail.
        /// </summary>
        static T PaginaCorrente<T>() => (T)((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext;

        [Fact]
        public async Task MieiOrdiniConIlTotale()
        {
            await Sara();

            // "swipe 3 down" reloads the list, which must still hold two orders and not duplicate
            // them.
            string schermo = Telefono.Usa(Menu, MieiOrdini, "swipe 3 down");

            Assert.Contains("== GestioneDocumenti (GestioneDocumentiViewModel) ==", schermo);
            // 41.2 is the sum of the order's two rows checked below: 2 × 12.5 = 25.0 and 18.0 less
            // 10% = 16.2.
            Assert.Contains($"[4]      • {DateTime.Today.AddDays(-5):dd/MM/yyyy} | Totale: | € | 41.2", schermo);
            Assert.Contains($"[5]      • {DateTime.Today.AddDays(-40):dd/MM/yyyy} | Totale: | € | 9.9", schermo);
            Assert.Equal(2, PaginaCorrente<GestioneDocumentiViewModel>().ListaDaVisualizzare.Count);
        }

        [Fact]
        public async Task RigheDiUnOrdineEIndietro()
        {
            await Sara();

            string schermo = Telefono.Usa(Menu, MieiOrdini, "tap 4", "back");

            Assert.Contains("== DettaglioDocumento (DettaglioDocumentoViewModel) ==", schermo);
            // The detail page prints the date with a two-digit year, unlike the dd/MM/yyyy of the
            // list.
            Assert.Contains($"       {DateTime.Today.AddDays(-5):dd/MM/yy}", schermo);
            Assert.Contains("• 2 | Cera opaca per capelli | Prezzo | € | 12.5 | Sconto | % | 0 | Importo | € | 25.0", schermo);
            Assert.Contains("• 1 | Olio da barba | Prezzo | € | 18.0 | Sconto | % | 10 | Importo | € | 16.2", schermo);
            Assert.IsType<GestioneDocumenti>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }
    }
}
