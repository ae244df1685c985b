/*
 * Loads the page's XAML layout and sends hardware back-button presses to its view model.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class Prenota : ContentPage
    {
        public Prenota()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (this.BindingContext as PrenotaViewModel).GoBack();
            // Returning true marks the press as handled, so the default back navigation does not
            // also run.
            return true;
        }
    }
}
