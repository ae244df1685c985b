/*
 * Declares a Xamarin.Forms page whose layout comes from its XAML, compiled ahead of time, with no
 * code-behind beyond construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Prism.Mvvm;
using MelroNex.CustomControls;
using Syncfusion.XForms.Buttons;
using Lottie.Forms;
using FFImageLoading.Svg.Forms;
using ZXing.Net.Mobile.Forms;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaQuando5 : ContentPage
    {
        /// <summary>
        /// InitializeComponent loads the controls declared in the page's XAML; without it the page
        /// stays empty.
        /// </summary>
        public PrenotaQuando5() => InitializeComponent();
    }
}
