using System;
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

        static T PaginaCorrente<T>() => (T)((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext;

        [Fact]
        public async Task MieiOrdiniConIlTotale()
        {
            await Sara();

            string schermo = Telefono.Usa(Menu, MieiOrdini, "swipe 3 down");

            Assert.Contains("== GestioneDocumenti (GestioneDocumentiViewModel) ==", schermo);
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
            Assert.Contains($"       {DateTime.Today.AddDays(-5):dd/MM/yy}", schermo);
            Assert.Contains("• 2 | Cera opaca per capelli | Prezzo | € | 12.5 | Sconto | % | 0 | Importo | € | 25.0", schermo);
            Assert.Contains("• 1 | Olio da barba | Prezzo | € | 18.0 | Sconto | % | 10 | Importo | € | 16.2", schermo);
            Assert.IsType<GestioneDocumenti>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }
    }
}
