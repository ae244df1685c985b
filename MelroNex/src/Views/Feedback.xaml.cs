/*
 * Code-behind page that routes the hardware back button to its FeedBackViewModel's GoBack rather
 * than default navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelroNex.ViewModels;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedBack : ContentPage
    {
        public FeedBack()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as FeedBackViewModel).GoBack();
            // Returning true marks the press as handled, so the platform skips its own back
            // navigation.
            return true;
        }
    }
}
