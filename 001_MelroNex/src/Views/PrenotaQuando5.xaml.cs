using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class PrenotaQuando5 : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaQuando5ViewModel).GoBack();

            // Returning true suppresses the default page pop; GoBack handles navigation instead.
            return true;
        }
    }
}
