using MelroNex.ViewModels.Altro;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        /// <summary>
        /// Creates its own view model instead of taking one injected.
        /// </summary>
        public About()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this view model
            // on first load.
            BindingContext = new AboutViewModel();
            InitializeComponent();
        }
    }
}
