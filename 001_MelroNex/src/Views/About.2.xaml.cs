using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public About()
        {
            // Builds the compiled XAML; its bindings expect an AboutViewModel binding context.
            InitializeComponent();
        }
    }
}
