/*
 * Xamarin.Forms page that fills ListaPagamenti from a nested item template holding a reference to
 * the page, and sends the back button to the view model's DoAnnulla.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticoloSuggerito : ContentPage
    {
        public ArticoloSuggerito()
        {
            InitializeComponent();
            // Each created item receives this page as the single entry of parentValues.
            BindableLayout.SetItemTemplate(ListaPagamenti, new DataTemplate(() => new PagamentoMerceTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ArticoloSuggeritoViewModel).DoAnnulla();
            // Returning true marks the press as handled, so the page is not popped automatically.
            return true;
        }

        private sealed partial class PagamentoMerceTemplate
        {
            internal object[] parentValues;
        }

    }
}
