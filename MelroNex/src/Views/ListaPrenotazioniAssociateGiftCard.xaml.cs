/*
 * Code-behind for a XAML-compiled Xamarin.Forms page whose hardware back button calls its view
 * model's GoBack instead of default navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Mvvm;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaPrenotazioniAssociateGiftCard : ContentPage
    {
        public ListaPrenotazioniAssociateGiftCard()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ViewModels.ListaPrenotazioniAssociateGiftCardViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not pop the page
            // itself.
            return true;
        }
    }
}
