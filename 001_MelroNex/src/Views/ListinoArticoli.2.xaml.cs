using MelroNex.ViewModels;
using MelroNex.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Microsoft.AppCenter.Analytics;
using Prism.Mvvm;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoArticoli : ContentPage
    {
    }
}
