/*
 * Checks that a fresh phone opens on the login page bound to FirstPageViewModel, and that logging
 * in with only a password shows an incomplete-data alert and stays on that page.
 */
using MelroNex.ViewModels;
using MelroNex.Views;
using Xamarin.Forms;
using Xunit;

namespace MelroNex.Tests
{
    public class AvvioTests
    {
        [Fact]
        public void SiApreSullaPaginaDiAccesso()
        {
            Telefono.Nuovo();
            // With no commands, Usa only prints the first screen.
            string schermo = Telefono.Usa();

            var pagina = ((NavigationPage)Application.Current.MainPage).CurrentPage;
            Assert.IsType<FirstPage>(pagina);
            Assert.IsType<FirstPageViewModel>(pagina.BindingContext);
            Assert.StartsWith("== FirstPage (FirstPageViewModel) ==", schermo);
        }

        [Fact]
        public void AccediSenzaCellulareAvvisaDatiIncompleti()
        {
            Telefono.Nuovo();
            // Only field 4 (the password) is filled before "tap 5" tries to log in; "ok" dismisses
            // the alert.
            string schermo = Telefono.Usa("type 4 482913", "tap 5", "ok");

            Assert.Contains("!! ALERT Dati incompleti: Inserisci il numero di cellulare e la password.", schermo);
            Assert.IsType<FirstPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }
    }
}
