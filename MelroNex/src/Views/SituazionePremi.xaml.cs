/*
 * Code-behind for a Xamarin.Forms page that loads its XAML layout and hands the hardware back
 * button to its view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelroNex.ViewModels;
using MelroNex.Behaviors;
using MelroNex.Converters;
using MelroNex.Helpers;
using FFImageLoading.Svg.Forms;
using Syncfusion.XForms.ProgressBar;
namespace MelroNex.Views
{
    public partial class SituazionePremi : ContentPage
    {
        public SituazionePremi()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as SituazionePremiViewModel).GoBack();
            // Returning true marks the press as handled, so the default page pop is skipped.
            return true;
        }
    }
}
