/*
 * Builds the page from its XAML, gives the article list its row template, and sends the hardware
 * back button to the view model instead of the default navigation.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelroNex.CustomControls;
using Xamarin.Forms.PlatformConfiguration;
using Microsoft.AppCenter.Analytics;
using Prism.Mvvm;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoArticoli : ContentPage
    {
        public ListinoArticoli()
        {
            // Must run first, because it creates ListaArticoli from the XAML.
            InitializeComponent();
            // The row is the one LoadDataTemplate (ListinoArticoli.ArticoloTemplate) builds.
            ListaArticoli.ItemTemplate = new DataTemplate(LoadDataTemplate);
        }

        protected override bool OnBackButtonPressed()
        {
            (base.BindingContext as ListinoArticoliViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself; BindingContext must already be a ListinoArticoliViewModel.
            return true;
        }
    }
}
