using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class ArticoloSuggerito : ContentPage
    {
        public ArticoloSuggerito()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ArticoloSuggeritoViewModel).DoAnnulla();
            // Returning true consumes the back press, so only DoAnnulla decides what happens next.
            return true;
        }

    }
}
