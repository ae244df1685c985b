using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Views;
using Plugin.Calendars;
using Plugin.LocalNotification;
using Xamarin.Forms;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// The recurring booking from the home page's menu at Barberia Porta Romana (shop 8: open every
    /// day 09:00-19:00, a slot every 30 minutes; Elena's bookings take Poltrona 1 at 10:00 on each of
    /// the 7 days from 8 to 14 days from today), against the shop's server stand-in.
    /// </summary>
    public class PrenotazionePeriodicaTests
    {
        static async Task Cliente(int neutro, int cliente)
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(neutro);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(cliente);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(8);
            Settings.NomeBarbiere = "Barberia Porta Romana";
            // The step order and the stations are read once per app run: this run is a new shop's.
            App.OrdinePrenotazione = null;
            App.ElencoPostazioni = null;
        }

        /// <summary>From the home page: the menu's "Prenotazione periodica", Taglio, Avanti, Poltrona 1.</summary>
        static readonly string[] Inizio = { "tap 1", "tap 36", "tap 7", "tap 8", "tap 3" };

        /// <summary>On the weekday page: every so many weeks, on the weekday of that date.</summary>
        static string[] Giorno(int settimane, DateTime data) =>
            new[] { "tap " + (1 + settimane), "tap " + (6 + ((int)data.DayOfWeek + 6) % 7) };

        /// <summary>On the calendar: the first and the last day (moving on month by month), then Avanti.</summary>
        static IEnumerable<string> Intervallo(DateTime da, DateTime a)
        {
            var mese = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            foreach (var giorno in new[] { da, a })
            {
                for (; mese < new DateTime(giorno.Year, giorno.Month, 1); mese = mese.AddMonths(1))
                    yield return "tap 3";
                yield return "tap " + (3 + giorno.Day);
            }
            yield return "tap " + (4 + DateTime.DaysInMonth(mese.Year, mese.Month));
        }

        static string Usa(params IEnumerable<string>[] parti) => Telefono.Usa(parti.SelectMany(p => p).ToArray());

        [Fact]
        public async Task SceglieFrequenzaEGiornoETornaIndietro()
        {
            await Cliente(112, 1102);

            string schermo = Usa(Inizio, Giorno(2, DateTime.Today), new[] { "back", "back" });

            Assert.Contains("== PrenotazionePeriodicaGiorno (PrenotazionePeriodicaGiornoViewModel) ==", schermo);
            Assert.Contains("[3]  • Ogni 2 sett.", schermo);
            Assert.Contains("[12] • Domenica", schermo);
            Assert.Contains("== DateRange (DateRangeViewModel) ==", schermo);
            Assert.IsType<PrenotaSceltaPostazione>(((NavigationPage)Application.Current.MainPage).CurrentPage);
            Assert.Equal(1, App.NStepPrenotazione);
        }

        [Fact]
        public async Task SceglieIlPrimoEUltimoGiorno()
        {
            await Cliente(112, 1102);
            var da = DateTime.Today.AddDays(1);
            var a = DateTime.Today.AddDays(40);
            var avanti = Intervallo(da, a).Last();

            string schermo = Usa(Inizio, Giorno(1, da), new[] { avanti, "ok" }, Intervallo(da, a));

            Assert.Contains("!! ALERT Da che giorno a che giorno?: Tocca il primo e l'ultimo giorno. [OK]", schermo);
            Assert.Contains($"Button \"{a.ToString("ddd d", new System.Globalization.CultureInfo("it-IT"))} *\"", schermo);
            Assert.Contains("== PrenotazionePeriodicaOra (PrenotazionePeriodicaOraViewModel) ==", schermo);
            Assert.Contains($"• {da.Day}/{da.Month}-{a.Day}/{a.Month}", schermo);
        }

        [Fact]
        public async Task SceglieUnOrarioDelGiorno()
        {
            await Cliente(112, 1102);
            var da = DateTime.Today.AddDays(1);

            string schermo = Usa(Inizio, Giorno(1, da), Intervallo(da, da.AddDays(30)), new[] { "tap 5" });

            Assert.Contains("[3]    Button \"09:00\"", schermo);
            Assert.Contains("[22]   Button \"18:30\"", schermo);
            Assert.DoesNotContain("Button \"19:00\"", schermo);
            Assert.Contains("== PrenotazionePeriodicaConferma (PrenotazionePeriodicaConfermaViewModel) ==", schermo);
            Assert.Contains("     10:00", schermo);
        }

        [Fact]
        public async Task ContaEPrenotaAncheSeLaConnessioneCadeUnaVolta()
        {
            // Every week on the weekday of the day in three weeks, at 09:00, for two weeks: two dates.
            await Cliente(112, 1102);
            var da = DateTime.Today.AddDays(20);

            string schermo;
            using (new Rete("ContaPossibiliPrenotazioni", Rete.Caduta))
            using (new Rete("CreaPrenotazionePeriodica", Rete.Caduta))
                schermo = Usa(Inizio, Giorno(1, da.AddDays(1)), Intervallo(da, da.AddDays(14)), new[] { "tap 3", "wait 3000", "tap 11", "wait 3000", "ok" });

            Assert.Contains("!! ALERT Prenotazione periodica: Confermate 2 su 2 Prenotazioni!", schermo);
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task ContaLeDateLibereEPrenota()
        {
            // Every week on the weekday of Elena's booking 10 days from today, at 10:00 on Poltrona 1,
            // for about two months: that date is taken, the others are booked.
            await Cliente(110, 1100);
            var preso = DateTime.Today.AddDays(10);
            var da = DateTime.Today.AddDays(1);
            var a = DateTime.Today.AddDays(62);
            int n = Enumerable.Range(1, 62).Count(g => DateTime.Today.AddDays(g).DayOfWeek == preso.DayOfWeek) - 1;
            var notifiche = ((RecordingNotificationService)LocalNotificationCenter.Current).All.Count;

            string schermo = Usa(Inizio, Giorno(1, preso), Intervallo(da, a), new[] { "tap 5", "type 4 60", "tap 11", "ok" });

            Assert.Contains("Prenotazioni possibili:", schermo);
            Assert.Contains("     " + n, schermo);
            Assert.Contains($"!! ALERT Prenotazione periodica: Confermate {n} su {n} Prenotazioni!", schermo);
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
            Assert.Equal(notifiche + n, ((RecordingNotificationService)LocalNotificationCenter.Current).All.Count);
            var calendario = (await CrossCalendars.Current.GetCalendarsAsync()).First(c => c.CanEditEvents);
            var eventi = await CrossCalendars.Current.GetEventsAsync(calendario, da, a.AddDays(1));
            Assert.Equal(n, eventi.Count(e => e.Name == "Taglio da Barberia Porta Romana" && e.Start.TimeOfDay == TimeSpan.FromHours(10)));

            // Only the taken date: nothing to book, no confirm.
            await Cliente(112, 1102);
            schermo = Usa(Inizio, Giorno(1, preso), Intervallo(preso, preso), new[] { "tap 5" });

            Assert.Contains("== PrenotazionePeriodicaConferma (PrenotazionePeriodicaConfermaViewModel) ==", schermo);
            Assert.Contains("Prenotazioni possibili:", schermo);
            Assert.DoesNotContain("Conferma\n", schermo.Substring(schermo.LastIndexOf("Prenotazioni possibili:")));
        }
    }
}
