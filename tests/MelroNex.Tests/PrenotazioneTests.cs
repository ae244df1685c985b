using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Views;
using Xamarin.Forms;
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
    }
}
