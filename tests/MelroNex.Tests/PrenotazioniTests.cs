/*
 * Checks the bookings list that the home page's tap 3 opens: future and past bookings, requests,
 * cancelling one or all, and the plus button. Accedi writes the neutral client id, the client id
 * and the shop id to local storage on a new phone before any command runs, so each test picks its
 * seeded data through those ids. Many asserts cut the output at the last echo of a command, so
 * only what was drawn after that step counts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Views;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// "Le mie prenotazioni" (the home page's first tile), against the shop's server stand-in:
    /// each test has its own seeded client (stubs/backend/README.md).
    /// </summary>
    public class PrenotazioniTests
    {
        /// <summary>A phone where the client (neutral id, registration id) is logged in at the shop.</summary>
        static async Task Accedi(int idClienteNeutro, int idCliente, int idBarbiere)
        {
            Telefono.Nuovo();
            // Each write is awaited, so all three ids are stored before the test's commands start
            // the app.
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(idClienteNeutro);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(idCliente);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(idBarbiere);
        }

        [Fact]
        public async Task VedoLePrenotazioniFuture()
        {
            await Accedi(80, 800, 1);

            string schermo = Telefono.Usa("tap 3");

            Assert.Contains("== GestionePrenotazioni (GestionePrenotazioniViewModel) ==", schermo);
            Assert.Contains("11:00 | Taglio uomo | Poltrona di Sara", schermo);
            Assert.Contains("15:00 | Barba | Sfumatura alta | Poltrona di Sara", schermo);
            // This booking is in the past list (see the next test), so the future list must leave
            // it out.
            Assert.DoesNotContain("Taglio e barba", schermo);
            Assert.Contains("Cancella tutte le prenotazioni", schermo);
        }

        [Fact]
        public async Task VedoLePrenotazioniPassate()
        {
            await Accedi(80, 800, 1);

            string schermo = Telefono.Usa("tap 3", "tap 5");

            // Cutting at the echoed tap 5 keeps only the past list, so the future entries printed
            // earlier cannot satisfy these checks.
            string passate = schermo.Substring(schermo.LastIndexOf("> tap 5"));
            Assert.Contains("11:00 | Taglio e barba | Poltrona di Nino", passate);
            Assert.DoesNotContain("Taglio uomo", passate);
        }

        [Fact]
        public async Task CancelloUnaPrenotazioneConIlSuoPromemoriaEIlSuoEvento()
        {
            await Accedi(81, 801, 1);
            var calendario = (await CrossCalendars.Current.GetCalendarsAsync()).First(c => c.Name == "Calendario");
            var evento = new CalendarEvent { Name = "Taglio uomo", Start = DateTime.Today.AddDays(4), End = DateTime.Today.AddDays(4).AddMinutes(30) };
            await CrossCalendars.Current.AddOrUpdateEventAsync(calendario, evento);
            // The preference and the notification share the key 8003. The preference's value joins
            // the calendar name and the event id with a bar, and the final asserts check that the
            // event and the pending notification are both gone after cancelling.
            Preferences.Set("8003", "Calendario|" + evento.ExternalID);
            await LocalNotificationCenter.Current.Show(new NotificationRequest { NotificationId = 8003, Schedule = { NotifyTime = DateTime.Now.AddDays(3) } });

            // tap 8 tries a booking that cannot be cancelled from the app, and ok closes that
            // alert. tap 7 then cancels the 09:30 booking, and sì confirms it.
            string schermo = Telefono.Usa("tap 3", "tap 8", "ok", "tap 7", "sì");

            Assert.Contains("!! ALERT Cancellazione: Questa prenotazione non si può cancellare dall'app: chiama il salone. [OK]", schermo);
            string dopo = schermo.Substring(schermo.LastIndexOf("> sì"));
            Assert.DoesNotContain("09:30 | Taglio uomo", dopo);
            Assert.Contains("16:00 | Barba | Poltrona di Sara", dopo);
            Assert.Null(await CrossCalendars.Current.GetEventByIdAsync(evento.ExternalID));
            Assert.DoesNotContain(await LocalNotificationCenter.Current.GetPendingNotificationList(), n => n.NotificationId == 8003);
        }

        [Fact]
        public async Task CancelloTutteLePrenotazioniPacchettoCompreso()
        {
            await Accedi(82, 802, 1);

            // tap 11 asks to cancel everything and sì confirms. The final tap 3 reopens the list,
            // which must now be empty.
            string schermo = Telefono.Usa("tap 3", "tap 11", "sì", "tap 3");

            Assert.Contains("!! ALERT Cancellazione: Vuoi cancellare tutte le prenotazioni? [Sì/No]", schermo);
            string dopo = schermo.Substring(schermo.LastIndexOf("> tap 3"));
            Assert.Contains("Niente da visualizzare", dopo);
            Assert.DoesNotContain("| Poltrona di", dopo);
        }

        [Fact]
        public async Task CancellaTutteAvvisaDellaBloccataPrimaDiTornareAllaHome()
        {
            await Accedi(86, 806, 1);

            string schermo = Telefono.Usa("tap 3", "tap 10", "sì", "ok");

            string dopo = schermo.Substring(schermo.LastIndexOf("> sì"));
            Assert.Contains("!! ALERT Cancellazione: Questa prenotazione non si può cancellare dall'app: chiama il salone. [OK]", dopo);
            // The warning must come before any MainPage header after sì, so the alert is shown
            // before the app returns home.
            Assert.DoesNotContain("== MainPage", dopo.Substring(0, dopo.IndexOf("!! ALERT")));
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task VedoLeMieRichieste()
        {
            await Accedi(83, 803, 2);

            string schermo = Telefono.Usa("tap 3", "tap 4");

            string richieste = schermo.Substring(schermo.LastIndexOf("> tap 4"));
            Assert.Contains("| 09:00", richieste);
            Assert.Contains("| 15:00", richieste);
            // This check runs on the whole output, so no Passate text may appear at any step for
            // this client.
            Assert.DoesNotContain("Passate", schermo);
        }

        [Fact]
        public async Task RitiroUnaRichiesta()
        {
            await Accedi(84, 804, 2);

            string schermo = Telefono.Usa("tap 3", "tap 4", "tap 5", "sì");

            Assert.Contains("!! ALERT Cancellazione: Vuoi ritirare questa richiesta? [Sì/No]", schermo);
            string dopo = schermo.Substring(schermo.LastIndexOf("> sì"));
            Assert.Contains("Niente da visualizzare", dopo);
            Assert.DoesNotContain("| 10:00", dopo);
        }

        [Fact]
        public async Task IlPiuSenzaPermessoAvvisaPoiIndietroAllaHome()
        {
            await Accedi(85, 805, 1);

            // After the refusal alert, ok closes it and a single back must reach MainPage.
            string schermo = Telefono.Usa("tap 3", "tap 7", "ok", "back");

            Assert.Contains("!! ALERT Nuova prenotazione: Al momento non puoi prenotare dall'app: chiama il salone. [OK]", schermo);
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task IlPiuApreLaPrenotazioneEDaLiSiTornaAllaListaPoiAllaHome()
        {
            await Accedi(80, 800, 1);

            string schermo = Telefono.Usa("tap 3", "tap 9", "back", "back");

            Assert.Contains("== Prenota (PrenotaViewModel) ==", schermo);
            // IndexOf takes the first back, so the list shown on returning from Prenota is
            // included; the second back leads to MainPage.
            string tornato = schermo.Substring(schermo.IndexOf("> back"));
            Assert.Contains("11:00 | Taglio uomo | Poltrona di Sara", tornato);
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }
    }
}
