/*
 * Compiled XAML page whose hardware back button calls its view model's GoBack instead of
 * performing default navigation.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElencoPremi : ContentPage
    {
        public ElencoPremi()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ElencoPremiViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms skips its own back
            // navigation.
            return true;
        }
    }
}
