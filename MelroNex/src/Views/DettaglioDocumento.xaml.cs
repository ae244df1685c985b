/*
 * Code-behind for a page that loads its compiled XAML and sends the hardware back button to its
 * view model instead of the default page pop.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using MelroNex.Models;
using Prism.Navigation;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioDocumento : ContentPage
    {
        public DettaglioDocumento()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as DettaglioDocumentoViewModel).GoBack();
            // Returning true marks the press as handled, so the default pop does not also run.
            return true;
        }
    }
}
