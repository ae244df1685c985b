using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaConferma : ContentPage
    {
        public PrenotaConferma()
        {
            InitializeComponent();
            // The payment page's addresses go to the view model, which tells paid from cancelled.
            PagamentoWebView.Navigating += (s, e) => (BindingContext as PrenotaConfermaViewModel)?.NavigatingCommand.Execute(e.Url);
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaConfermaViewModel).GoBack();
            // True stops the default pop; the view model navigates instead.
            return true;
        }
    }
}
