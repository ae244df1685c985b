using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class DettaglioDocumento : ContentPage
    {
        public DettaglioDocumento()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as DettaglioDocumentoViewModel).GoBack();
            // Returning true marks the press handled, so only the view model navigates back.
            return true;
        }
    }
}
