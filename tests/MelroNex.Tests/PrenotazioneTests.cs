using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using MelroNex.Helpers;
using MelroNex.ViewModels;
using MelroNex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// Booking an appointment (services, station, day, slot, confirmation), against the shop's
    /// server stand-in (stubs/backend/start). Davide Conti (90) is registered at shops 1-5.
    /// </summary>
    public class PrenotazioneTests
    {
        private static async Task DavideNelSalone(int id_cliente, int id_barbiere, string guid, string nome)
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(90);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(id_cliente);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(id_barbiere);
            await ScriviLeggiDatiLocali.ScriviGUID_Barbiere(guid);
            Settings.NomeBarbiere = nome;
            // The step order and the stations are read once per app run: this run is a new shop's.
            App.OrdinePrenotazione = null;
            App.ElencoPostazioni = null;
        }

        [Fact]
        public async Task ScegliePostazioneGiornoOraEConfermaDallaHome()
        {
            await DavideNelSalone(904, 5, "c3e8a1d4-6b2f-4f90-a5e7-91d2b4c6e803", "Barbiere Express");

            // new booking, "Taglio veloce", Avanti, the only station, the day after tomorrow, its first slot, Conferma
            string schermo = Telefono.Usa("tap 10", "tap 7", "tap 8", "tap 2", "tap 4", "tap 4", "tap 11");

            Assert.Contains("== Prenota (PrenotaViewModel) ==", schermo);
            Assert.Contains("[8]  Avanti | Taglio veloce · 30 min · € 12,00", schermo);
            Assert.Contains("== PrenotaSceltaPostazione (PrenotaSceltaPostazioneViewModel) ==", schermo);
            Assert.Contains("[2]  • Poltrona unica", schermo);
            Assert.Contains("== PrenotaOra (PrenotaOraViewModel) ==", schermo);
            Assert.Contains("[4]  Button \"09:00\"", schermo);
            Assert.Contains("== PrenotaConferma (PrenotaConfermaViewModel) ==", schermo);
            Assert.Contains("     Dopodomani", schermo);
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task UnGiornoSenzaOrariLiberi()
        {
            await DavideNelSalone(904, 5, "c3e8a1d4-6b2f-4f90-a5e7-91d2b4c6e803", "Barbiere Express");

            // "Taglio veloce", Avanti, the only station, tomorrow (Marta's two bookings fill it)
            string schermo = Telefono.Usa("tap 10", "tap 7", "tap 8", "tap 2", "tap 3");

            string giorno = schermo.Substring(schermo.LastIndexOf("> tap 3"));
            Assert.Contains("     Nessun orario libero in questo giorno.", giorno);
            Assert.DoesNotContain("Button", giorno);
        }

        [Fact]
        public async Task PostazioneGiornoEOraInUnaPaginaSola()
        {
            await DavideNelSalone(902, 3, "643d436a-7017-43a6-854b-b111ca76c454", "Il Barbiere di Trastevere");
            // the day chips follow the station's: every day but Monday from today, for 30 days
            int giorni = Enumerable.Range(0, 30).Count(i => DateTime.Today.AddDays(i).DayOfWeek != DayOfWeek.Monday);

            // "Taglio", Avanti, the second day, its first slot, Conferma
            string schermo = Telefono.Usa("tap 10", "tap 7", "tap 9", "tap 4", $"tap {3 + giorni}", "tap 11");

            Assert.Contains("== PrenotaQuando5 (PrenotaQuando5ViewModel) ==", schermo);
            Assert.Contains("[2]  • Poltrona di Gianni", schermo);
            Assert.Contains($"[{3 + giorni}] Button \"09:30\"", schermo);
            Assert.Contains("     Poltrona di Gianni\n[2]  Editor \"Note\":", schermo);
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task IndietroDallaPostazioneEDiNuovoIlGiornoHaLePostazioni()
        {
            await DavideNelSalone(901, 2, "893308ec-5276-491e-9d00-83e8eafaf118", "Salone Gentiluomo");

            // "Taglio classico", Avanti, a day, back to the days, the day again
            string schermo = Telefono.Usa("tap 10", "tap 8", "tap 9", "tap 4", "back", "tap 4");

            string postazioni = schermo.Substring(schermo.LastIndexOf("> tap 4"));
            Assert.Contains("== PrenotaSceltaPostazione (PrenotaSceltaPostazioneViewModel) ==", postazioni);
            Assert.Contains("[3]  • Poltrona 1", postazioni);
        }

        [Fact]
        public async Task DalBarbiereDellaPrenotazionePeriodicaIndietroFinoAllaHome()
        {
            await DavideNelSalone(903, 4, "5b0f3c2e-9d41-4a7e-8c13-2f6a9e4d7b10", "Barber Studio Navigli");

            // the menu's "Prenotazione periodica", Andrea, then back three times
            Telefono.Usa("tap 1", "tap 36", "tap 6", "back", "back", "back");

            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task OrarioPrenotatoIntantoDaUnAltroCliente()
        {
            await DavideNelSalone(904, 5, "c3e8a1d4-6b2f-4f90-a5e7-91d2b4c6e803", "Barbiere Express");

            // in three days at 09:00; while the confirmation shows, Marta books that slot
            string schermo = Usa("tap 10", "tap 7", "tap 8", "tap 2", "tap 5", "tap 4",
                Quando<PrenotaConferma>(() => Prenota(906, DateTime.Today.AddDays(3).AddHours(9)), "tap 11"), "ok");

            Assert.Contains("!! ALERT Conferma prenotazione: Questo orario è appena stato prenotato: scegline un altro. [OK]", schermo);
            Assert.Contains("Scegli un altro orario", schermo.Substring(schermo.LastIndexOf("> ok")));
            Assert.IsType<PrenotaConferma>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task GliOrariLiberiSiAggiornanoQuandoUnAltroPrenota()
        {
            await DavideNelSalone(904, 5, "c3e8a1d4-6b2f-4f90-a5e7-91d2b4c6e803", "Barbiere Express");

            // the slots of four days from now; Marta books 09:00 meanwhile
            string schermo = Usa("tap 10", "tap 7", "tap 8", "tap 2", "tap 6",
                Quando<PrenotaOra>(() => { Prenota(906, DateTime.Today.AddDays(4).AddHours(9)); Thread.Sleep(3000); }, "screen"));

            Assert.Contains("[4]  Button \"09:00\"", schermo);
            string dopo = schermo.Substring(schermo.LastIndexOf("> screen"));
            Assert.Contains("[4]  Button \"09:30\"", dopo);
            Assert.DoesNotContain("09:00", dopo);
        }

        /// <summary>A booking by another client, as the shop's server takes it (the slot of station 8 at that time).</summary>
        private static void Prenota(int id_cliente, DateTime inizio)
        {
            int id = 8 * 10_000_000 + (int)(inizio - new DateTime(2020, 1, 1)).TotalMinutes;
            using var client = new HttpClient();
            var corpo = new StringContent($"{{\"id_cliente\":\"{id_cliente}\",\"prestazioni\":\"14\",\"id_disponibilita\":\"{id}\"}}", Encoding.UTF8, "application/json");
            var risposta = client.PostAsync("https://booking-functions.example/api/CreaPrenotazione", corpo).Result.Content.ReadAsStringAsync().Result;
            Assert.StartsWith("OK|", risposta);
        }

        /// <summary>A line that waits until the page T is shown and loaded, does what another client does, then is the command.</summary>
        private static Func<string> Quando<T>(Action azione, string comando) where T : Page => () =>
        {
            var limite = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < limite && !((Application.Current?.MainPage as NavigationPage)?.CurrentPage is T pagina && pagina.BindingContext is Prism.Mvvm.BindableBase vm && !(bool)vm.GetType().GetProperty("IsWaiting").GetValue(vm)))
                Thread.Sleep(100);
            Thread.Sleep(1000);
            azione();
            return comando;
        };

        /// <summary>As Telefono.Usa, with lines that may wait for the app (Quando).</summary>
        private static string Usa(params object[] righe)
        {
            var uscita = new StringWriter();
            TextScreen.In = new Righe(righe);
            TextScreen.Out = uscita;
            Launcher.Start(typeof(MelroNex.Droid.MainActivity).Assembly);
            return uscita.ToString();
        }

        private sealed class Righe : TextReader
        {
            private readonly Queue<object> _righe;

            public Righe(object[] righe) => _righe = new Queue<object>(righe);

            public override string ReadLine()
            {
                if (_righe.Count == 0)
                    return null;
                var riga = _righe.Dequeue();
                return riga is Func<string> f ? f() : (string)riga;
            }
        }
    }
}