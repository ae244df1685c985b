/*
 * Xamarin.Forms page that sends hardware back-button presses to its bound view model's GoBack
 * instead of using the default navigation.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaPrenotazioniAssociateAbbonamento : ContentPage
    {
        public ListaPrenotazioniAssociateAbbonamento()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ListaPrenotazioniAssociateAbbonamentoViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not also pop the
            // page.
            return true;
        }
    }
}
