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
        private static async Task ClienteNelSalone(int id_clienteNeutro, int id_cliente, int id_barbiere, string guid, string nome)
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(id_clienteNeutro);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(id_cliente);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(id_barbiere);
            await ScriviLeggiDatiLocali.ScriviGUID_Barbiere(guid);
            Settings.NomeBarbiere = nome;
        }

        [Fact]
        public void ListinoDalLoginPerCategoriaEPerPrezzoPoiTornaAlLogin()
        {
            Telefono.Nuovo();

            string schermo = Telefono.Usa("tap 13", "tap 8", "tap 4", "back");

            Assert.Contains("== ListinoPrestazioni (ListinoPrestazioniViewModel) ==", schermo);
            Assert.Contains("     Barberia Da Nino", schermo);
            Assert.Contains("[6]    • Barba | Barba | 20 minuti | 12 | .00", schermo);
            Assert.Contains("[6]    • Shampoo e piega | Capelli | 15 minuti | 8 | .00", schermo);
            Assert.Contains("[9]    • Taglio e barba | Capelli e barba | 45 minuti | 27 | .00", schermo);
            Assert.IsType<FirstPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task ListinoDiUnSaloneSenzaListinoEVuoto()
        {
            await ClienteNelSalone(2, 103, 2, "893308ec-5276-491e-9d00-83e8eafaf118", "Salone Gentiluomo");

            string schermo = Telefono.Usa("tap 5");

            Assert.Contains("== ListinoPrestazioni (ListinoPrestazioniViewModel) ==", schermo);
            Assert.Contains("Questo salone non ha ancora un listino.", schermo);
        }

        [Fact]
        public async Task PrestazioneMostraDescrizioneEFotoDaAzurite()
        {
            await ClienteNelSalone(1, 101, 1, "f7185c04-832c-42b3-b96f-b10679b984f2", "Barberia Da Nino");

            string schermo = Telefono.Usa("tap 5", "tap 9");

            Assert.Contains("== DettaglioPrestazione (DettaglioPrestazioneViewModel) ==", schermo);
            Assert.Contains("       Taglio uomo e barba nello stesso appuntamento.", schermo);
            Assert.Contains("Image https://storage.example/barbershop/f7185c04-832c-42b3-b96f-b10679b984f2/3-Foto-00.jpg", schermo);
        }
    }
}
