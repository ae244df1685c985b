using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoPrestazioni : ContentPage
    {
        public ListinoPrestazioni()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ViewModels.ListinoPrestazioniViewModel).GoBack();

            // Returning true cancels the default back action, so only the view model's GoBack
            // navigates.
            return true;
        }
    }
}
