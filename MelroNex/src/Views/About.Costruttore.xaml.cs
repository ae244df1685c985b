using MelroNex.ViewModels;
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
            // The people's cards are LoadPersonaTemplate's; the credits use the page's CreditTemplate.
            Persone.ItemTemplate = new DataTemplate(LoadPersonaTemplate);
        }
    }
}
