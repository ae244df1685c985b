/*
 * Logs a client in to shop 1 on a fresh phone, checks the home page's name, address and menu
 * entries, then logs out from the menu. After logout the app is back on the login page and
 * App.ID_Barbiere is 0.
 */
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Views;
using Xamarin.Forms;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// The home page of the current shop, against the shop's server stand-in (stubs/backend/start).
    /// </summary>
    public class MainPageTests
    {
        [Fact]
        public async Task ClienteConSaloneApreContattiEMenuEdEsce()
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(1);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(101);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(1);
            Settings.NomeBarbiere = "Barberia Da Nino";

            // "tap 19" opens the contacts, "tap 1" the menu, and "tap 37" its logout entry.
            string schermo = Telefono.Usa("tap 9", "tap 19", "tap 1", "tap 37");

            Assert.StartsWith("== MainPage (MainPageViewModel) ==", schermo);
            Assert.Contains("     Barberia Da Nino", schermo);
            Assert.Contains("     Via Torino 45, 20123 Milano", schermo);
            Assert.Contains("[20] • Nuova prenotazione", schermo);
            Assert.Contains("[37] • Esci", schermo);
            Assert.IsType<FirstPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
            // Logging out clears the shop ID kept on App as well as changing the page.
            Assert.Equal(0, App.ID_Barbiere);
        }
    }
}
