using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class ListinoArticoli : ContentPage
    {
        public ListinoArticoli()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (base.BindingContext as ListinoArticoliViewModel).GoBack();
            // Returning true cancels the default back navigation, leaving it to the view model's
            // GoBack.
            return true;
        }
    }
}
