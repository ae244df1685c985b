using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// The online shop of Barberia del Porto (shop 10), against the shop's server stand-in: its
    /// articles, the cart, the delivery recipient and the order. Each test has its own client.
    /// </summary>
    public class NegozioOnlineTests
    {
        static readonly string Outbox = Path.Combine(Path.GetDirectoryName(typeof(NegozioOnlineTests).Assembly.Location), "../../../../../stubs/backend/outbox.log");

        /// <summary>A new phone where the client is logged in at shop 10, with an empty cart.</summary>
        static async Task Cliente(int idClienteNeutro, int idCliente)
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(idClienteNeutro);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(idCliente);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(10);
            Settings.NomeBarbiere = "Barberia del Porto";
            CarrelloViewModel.Righe.Clear();
            CarrelloViewModel.Pagamento = 0;
        }

        static object PaginaCorrente() => ((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext;

        [Fact]
        public async Task CercaFiltraInOffertaEMetteNelCarrello()
        {
            await Cliente(140, 1400);

            // Negozio; search "olio", clear it; on sale only: the wax, twice; all again: the oil.
            string schermo = Telefono.Usa("tap 1", "tap 29", "type 5 olio", "type 5 ", "tap 6", "tap 8", "tap 8", "tap 6", "tap 9");

            Assert.Contains("== ListinoArticoli (ListinoArticoliViewModel) ==", schermo);
            Assert.Contains("[8]      • Olio da barba | 15.00 | €", schermo);
            Assert.Contains("[6]    Image resource://MelroNex.Resources.onsaleyellow.svg", schermo);
            Assert.Contains("[8]      • Cera opaca | 9.90 | € | 12.50 | €", schermo);
            Assert.Contains("[11]     • Shampoo rinforzante | 11.00 | €", schermo);
            var listino = Assert.IsType<ListinoArticoliViewModel>(PaginaCorrente());
            Assert.Equal(2, listino.NRigheCarrello);
            Assert.Equal(new[] { "Cera opaca:2", "Olio da barba:1" }, CarrelloViewModel.Righe.Select(r => r.Descrizione + ":" + r.Quantita));
        }

        [Fact]
        public async Task NelCarrelloUnToccoTogliUnPezzo()
        {
            await Cliente(140, 1400);

            // Wax twice and oil in the cart; open it; take one wax off, then the oil.
            string schermo = Telefono.Usa("tap 1", "tap 29", "tap 8", "tap 8", "tap 9", "tap 3", "tap 2", "tap 3");

            Assert.Contains("[2]  • Cera opaca | Prezzo | 9.90 | € | Q.tà | 2 | Importo | 19.80 | €", schermo);
            Assert.Contains("     34.80", schermo);
            Assert.Contains("[2]  • Cera opaca | Prezzo | 9.90 | € | Q.tà | 1 | Importo | 9.90 | €", schermo);
            var carrello = Assert.IsType<CarrelloViewModel>(PaginaCorrente());
            Assert.Equal(9.90m, carrello.Totale);
            Assert.Single(CarrelloViewModel.Righe);
        }

        [Fact]
        public async Task IndirizzoDiConsegnaConUnCampoVuotoRifiutato()
        {
            await Cliente(141, 1402);

            // From the side menu: no province, refused; then the province and "in negozio", saved.
            string schermo = Telefono.Usa("tap 1", "tap 33", "type 4 Piero Longo", "type 5 Via Po 3", "type 6 Torino9", "type 7 10123", "tap 9", "tap 11", "ok",
                "type 8 to", "tap 11", "ok", "tap 1", "tap 33");

            Assert.Contains("!! ALERT Indirizzo di consegna: Compila tutti i campi e scegli come pagare. [OK]", schermo);
            Assert.Contains("!! ALERT Indirizzo di consegna: Indirizzo di consegna salvato. [OK]", schermo);
            var destinatario = Assert.IsType<ProfiloDestinatarioViewModel>(PaginaCorrente());
            Assert.Equal("Torino", destinatario.DestinatarioComune);
            Assert.Equal("10123", destinatario.DestinatarioCAP);
            Assert.Equal("TO", destinatario.DestinatarioProvincia);
            Assert.Equal(1, destinatario.ListaPagamentoMerce.Single(p => p.IsActive).ID);
        }

        [Fact]
        public async Task OrdinaPagandoInNegozio()
        {
            await Cliente(142, 1403);

            // The oil in the cart; Ordina; the recipient saved is confirmed; the order is placed;
            // Chiudi, and the menu's "I miei ordini".
            string schermo = Telefono.Usa("tap 1", "tap 29", "tap 9", "tap 3", "tap 3", "tap 10", "tap 1", "tap 1", "tap 23");

            Assert.Contains("Compila tutti i campi, anche se il destinatario sei tu.", schermo);
            Assert.Contains("== FineOrdine (FineOrdineViewModel) ==", schermo);
            Assert.Contains("Ordine inviato.", schermo);
            Assert.DoesNotContain("L'ordine non è stato inviato.", schermo);
            Assert.Contains($"[4]      • {System.DateTime.Today:dd/MM/yyyy} | Totale: | € | 15.0", schermo);
            Assert.Contains(File.ReadAllLines(Outbox), riga => riga.StartsWith("EMAIL marta.sala@example.com: ordine n.")
                && riga.Contains("1 x Olio da barba; totale 15,00 €, da pagare in negozio; consegna a Marta Sala"));
            Assert.Empty(CarrelloViewModel.Righe);
        }

        [Fact]
        public async Task PagandoConPayPalLOrdineNonParte()
        {
            await Cliente(143, 1404);

            // Dario pays goods by PayPal: the oil in the cart; Ordina; Salva; PayPal answers unpaid.
            string schermo = Telefono.Usa("tap 1", "tap 29", "tap 9", "tap 3", "tap 3", "tap 10", "ok");

            Assert.Contains("!! WEB https://www.paypal.com/cgi-bin/webscr", schermo);
            Assert.Contains("!! WEB http://www.payment-return.example/ko.html", schermo);
            Assert.Contains("!! ALERT Pagamento ordine: Il pagamento con PayPal non è riuscito: l'ordine non è stato inviato. [OK]", schermo);
            Assert.Contains("L'ordine non è stato inviato.", schermo);
            Assert.DoesNotContain(File.ReadAllLines(Outbox), riga => riga.StartsWith("EMAIL dario.neri@example.com"));
            Assert.Single(CarrelloViewModel.Righe);
        }

        [Fact]
        public async Task DopoLaPrenotazioneDiUnaBarbaLOlioSuggeritoVaNelCarrello()
        {
            await Cliente(144, 1405);
            await ScriviLeggiDatiLocali.ScriviGUID_Barbiere("5b0e7c2a-1d4f-4c8e-9a63-2f7d8e1b4c10");
            App.OrdinePrenotazione = null;
            App.ElencoPostazioni = null;

            // New booking: "Barba", Avanti, Ciro's chair, the day after tomorrow, its first slot,
            // Conferma; the suggested oil, paid by PayPal, into the cart.
            string schermo = Telefono.Usa("tap 10", "tap 6", "tap 8", "tap 2", "tap 4", "tap 8", "tap 11", "tap 2", "tap 3");

            Assert.Contains("== ArticoloSuggerito (ArticoloSuggeritoViewModel) ==", schermo);
            Assert.Contains("     Olio da barba", schermo);
            Assert.Contains("     15.00 €", schermo);
            Assert.Contains("== Carrello (CarrelloViewModel) ==", schermo);
            Assert.Contains("[2]  • Olio da barba | Prezzo | 15.00 | € | Q.tà | 1 | Importo | 15.00 | €", schermo);
            Assert.Equal(2, CarrelloViewModel.Pagamento);
        }
    }
}
