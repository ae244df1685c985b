/*
 * Page whose back button is handed to its bound view model instead of default navigation.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatBot : ContentPage
    {
        public ChatBot()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ChatBotViewModel viewModel)
                viewModel.GoBack();


            // Returning true marks the press as handled, so the platform does not pop the page,
            // even without that view model.
            return true;
        }
    }
}
