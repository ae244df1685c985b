using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioPrestazione : ContentPage
    {
        /// <summary>
        /// BindingContext is set by Prism's view-model autowiring declared in the XAML.
        /// </summary>
        public DettaglioPrestazione()
        {
            InitializeComponent();
        }
    }
}
