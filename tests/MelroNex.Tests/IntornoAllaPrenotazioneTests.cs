using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Views;
using Plugin.Calendars;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// Around the booking (reminder, device calendar, online payment, waiting list, missing phone or
    /// name), at Barberia Ponte Vecchio (shop 6, one station, open every day 9-12) against the shop's
    /// server stand-in: each test has its own seeded client and day.
    /// </summary>
    public class IntornoAllaPrenotazioneTests
    {
        private static readonly DateTime Domani = DateTime.Today.AddDays(1);

        /// <summary>A phone where the client (neutral id, registration id) is logged in at shop 6, or at the shop given.</summary>
        private static async Task NelSalone(int idClienteNeutro, int idCliente, int idBarbiere = 6, string guid = "5b2d9c41-7e6a-4f3b-8c10-d6a4e2f90606", string nome = "Barberia Ponte Vecchio")
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(idClienteNeutro);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(idCliente);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(idBarbiere);
            await ScriviLeggiDatiLocali.ScriviGUID_Barbiere(guid);
            Settings.NomeBarbiere = nome;
            // The step order and the stations are read once per app run: this run is a new shop's.
            App.OrdinePrenotazione = null;
            App.ElencoPostazioni = null;
        }

        [Fact]
        public async Task PromemoriaEAppuntamentoNelCalendarioSceltoNelPopup()
        {
            await NelSalone(102, 1002);

            // "+", Barba, Avanti, the station, tomorrow, 09:00; the calendar popup, "Lavoro"; 30 minutes before; Conferma
            string schermo = Telefono.Usa("tap 10", "tap 6", "tap 8", "tap 2", "tap 3", "tap 4", "tap 6", "tap 2", "type 4 30", "tap 11");

            Assert.Contains("== PopUpCalendari (PopUpCalendariViewModel) ==", schermo);
            Assert.Contains("[2]  • Lavoro", schermo);
            Assert.Contains("[6]  Lavoro", schermo);
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
            var promemoria = (await LocalNotificationCenter.Current.GetPendingNotificationList())
                .Single(n => n.Schedule.NotifyTime == Domani.AddHours(8).AddMinutes(30) && n.Description.Contains("Barba"));
            Assert.Equal("Prenotazione Barberia Ponte Vecchio", promemoria.Title);
            Assert.Equal("Tra 30 min. Barberia Ponte Vecchio ti aspetta per Barba. Porta la tessera fedeltà.", promemoria.Description);
            string[] evento = Preferences.Get(promemoria.NotificationId.ToString(), "").Split('|');
            Assert.Equal("Lavoro", evento[0]);
            var scritto = await CrossCalendars.Current.GetEventByIdAsync(evento[1]);
            Assert.Equal("Barba da Barberia Ponte Vecchio", scritto.Name);
            Assert.Equal(Domani.AddHours(9), scritto.Start);
            Assert.Equal(Domani.AddHours(9).AddMinutes(20), scritto.End);
            Assert.Equal(new[] { 60d, 1440d }, scritto.Reminders.Select(r => r.TimeBefore.TotalMinutes));
        }

        [Fact]
        public async Task LaConfermaSenzaRispostaSiPuoRipetere()
        {
            await NelSalone(102, 1002);

            // "+", Barba, Avanti, the station, in four days, 09:00, Conferma: the request times out;
            // Conferma again: the connection drops once, and the call is tried again
            string schermo;
            using (new Rete("CreaPrenotazione", Rete.Scaduta, Rete.Caduta))
                schermo = Telefono.Usa("tap 10", "tap 6", "tap 8", "tap 2", "tap 6", "tap 4", "tap 11", "ok", "tap 11", "wait 3000");

            Assert.Contains("!! ALERT Conferma prenotazione: Non è stato possibile inviare la richiesta. Riprova. [OK]", schermo);
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
            Assert.Contains(await LocalNotificationCenter.Current.GetPendingNotificationList(),
                n => n.Schedule.NotifyTime == DateTime.Today.AddDays(4).AddHours(9).AddMinutes(-Settings.NMinutiAvviso));
        }

        [Fact]
        public async Task IlPagamentoOnlineNonRiesceENonPrenota()
        {
            await NelSalone(101, 1001);

            // "+", Taglio (5 euro of deposit), Avanti, the station, tomorrow, 09:00, "Conferma e paga"
            string schermo = Telefono.Usa("tap 10", "tap 7", "tap 8", "tap 2", "tap 3", "tap 4", "tap 11", "ok");

            Assert.Contains("[11] Button \"Conferma e paga\"", schermo);
            Assert.DoesNotContain("Button \"Conferma\"", schermo);
            Assert.Contains("!! WEB https://www.paypal.com/cgi-bin/webscr", schermo);
            Assert.Contains("!! WEB http://www.payment-return.example/ko.html", schermo);
            Assert.Contains("!! ALERT Pagamento Ordine: C'è stato un errore nel pagamento, oppure è stato annullato. [OK]", schermo);
            Assert.DoesNotContain("!! NOTIFICA", schermo);
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task ChiedoDiEssereAvvisatoSeSiLiberaUnOrarioOccupato()
        {
            await NelSalone(104, 1004);

            // "+", Taglio, Avanti, the station, the day after tomorrow (10:00 is Bruno's), "Non trovi l'ora che cerchi?", 10:00, Conferma
            string schermo = Telefono.Usa("tap 10", "tap 7", "tap 8", "tap 2", "tap 4", "tap 12", "tap 2", "tap 5", "ok");

            string popup = schermo.Substring(schermo.IndexOf("== PopUpSeSiLibera"));
            string primaDiScegliere = popup.Substring(0, popup.IndexOf("> tap 2"));
            Assert.Contains("[1]  Button \"09:45\"", primaDiScegliere);
            Assert.Contains("[4]  Button \"Tutte\"", primaDiScegliere);
            Assert.DoesNotContain("Conferma", primaDiScegliere);
            Assert.Contains("[2]  Button \"✓ 10:00\"", popup);
            Assert.Contains("!! ALERT Avvisami se si libera un orario: Richiesta inviata", popup);
            Assert.Contains("== PrenotaOra (PrenotaOraViewModel) ==", schermo.Substring(schermo.LastIndexOf("> ok")));
            using (var client = new HttpClient())
            {
                var risposta = await client.PostAsync("https://api3.example/api/ElencoRichieste", new StringContent("{\"id_cliente\":\"1004\"}", Encoding.UTF8, "application/json"));
                Assert.Contains(DateTime.Today.AddDays(2).ToString("yyyy-MM-dd") + "T10:00:00", await risposta.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task UnUtenteAppleSenzaNomeNeCellulareLiDaPrimaDiConfermare()
        {
            Telefono.Nuovo();
            App.OrdinePrenotazione = null;
            App.ElencoPostazioni = null;

            // Apple without email or name, join shop 6, "+", Barba, Avanti, the station, in three days, 09:00:
            // a number without "+39" is asked again, then a name with "Apple" in it
            string schermo = Telefono.Usa("tap 9", "001000.4821aa0010bb0010cc0010dd0010ee00.1000", "", "", "", "",
                "tap 1", "sì", "scan 5b2d9c41-7e6a-4f3b-8c10-d6a4e2f90606", "tap 10", "tap 6", "tap 8", "tap 2", "tap 5", "tap 4",
                "3100000077", "+393100000077", "Utente Apple", "Anna Verdi");

            string conferma = schermo.Substring(schermo.LastIndexOf("> tap 4"));
            Assert.Equal(2, conferma.Split("!! PROMPT Inserisci il numero di cellulare.").Length - 1);
            Assert.Equal(2, conferma.Split("!! PROMPT Devi inserire il tuo Nome: Nome e Cognome (\"Mario Rossi\") [Salva/]").Length - 1);
            Assert.Contains("== PrenotaConferma (PrenotaConfermaViewModel) ==", schermo.Substring(schermo.LastIndexOf("> Anna Verdi")));
            Assert.Equal("Anna Verdi", App.NomeCliente);
            using (var client = new HttpClient())
            {
                var risposta = await client.PostAsync("https://booking-functions.example/api/VerificaNCellularePresente", new StringContent("{\"id\":\"100\"}", Encoding.UTF8, "application/json"));
                Assert.Equal("+39 3100000077", await risposta.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task PrenotoUnPacchettoUnServizioDopoLAltroNelleSuePostazioni()
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(105);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(1005);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(7);
            await ScriviLeggiDatiLocali.ScriviGUID_Barbiere("7c3e1a95-2b4d-4e6f-9a08-b1c2d3e40707");
            App.OrdinePrenotazione = null;
            App.ElencoPostazioni = null;

            // "+", Shampoo (at the basin) and Taglio (in the chair), Avanti, any station, tomorrow, 09:00, Conferma; my bookings
            string schermo = Telefono.Usa("tap 10", "tap 6", "tap 7", "tap 8", "tap 2", "tap 3", "tap 4", "tap 11", "tap 3");

            string ore = schermo.Substring(schermo.IndexOf("== PrenotaOra"));
            Assert.Contains("[13] Button \"11:15\"", ore);
            Assert.DoesNotContain("Button \"11:30\"", ore);
            string mie = schermo.Substring(schermo.LastIndexOf("> tap 3"));
            Assert.Contains("| 09:00 | Shampoo | Lavaggio", mie);
            Assert.Contains("| 09:15 | Taglio | Poltrona di Luca", mie);
        }

        [Fact]
        public async Task IlPacchettoSenzaRispostaNonHaOrari()
        {
            await NelSalone(105, 1005, 7, "7c3e1a95-2b4d-4e6f-9a08-b1c2d3e40707", "Salone Duomo");

            // the search of the day's free times gets no answer
            string schermo;
            using (new Rete("ChiediFascieDisponibili", Enumerable.Repeat<Func<Exception>>(Rete.Scaduta, 5).ToArray()))
                schermo = Telefono.Usa("tap 10", "tap 6", "tap 7", "tap 8", "tap 2", "tap 4");

            string ore = schermo.Substring(schermo.LastIndexOf("> tap 4"));
            Assert.Contains("     Nessun orario libero in questo giorno.", ore);
            Assert.Contains("[4]  Button \"Riprova\"", ore);
        }

        [Fact]
        public async Task IlPacchettoSuUnaPaginaSolaMostraGliOrariDelGiorno()
        {
            await NelSalone(106, 1006, 12, "9d4f2b86-3c5e-4a71-8b29-e0f1a2b31212", "Salone Santa Croce");

            // "+", Shampoo and Taglio, Avanti (the first station and day are chosen on opening), tomorrow
            string schermo = Telefono.Usa("tap 10", "tap 6", "tap 7", "tap 8", "tap 6", "screen");

            string domani = schermo.Substring(schermo.LastIndexOf("> screen"));
            Assert.Contains("Button \"09:00\"", domani);
            Assert.Contains("Button \"11:15\"", domani);
            Assert.DoesNotContain("Button \"11:30\"", domani);

            // the search of the day's free times gets no answer: no times
            await NelSalone(106, 1006, 12, "9d4f2b86-3c5e-4a71-8b29-e0f1a2b31212", "Salone Santa Croce");
            using (new Rete("ChiediFascieDisponibili", Enumerable.Repeat<Func<Exception>>(Rete.Scaduta, 4).ToArray()))
                schermo = Telefono.Usa("tap 10", "tap 6", "tap 7", "tap 8", "tap 6", "screen");
            Assert.DoesNotContain("Button", schermo.Substring(schermo.LastIndexOf("> screen")));
        }
    }
}
