using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class ProfiloDestinatario : ContentPage
    {
        public ProfiloDestinatario()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ProfiloDestinatarioViewModel).GoBack();

            // Returning true cancels the platform's back navigation; the view model navigates
            // instead.
            return true;
        }
    }
}
