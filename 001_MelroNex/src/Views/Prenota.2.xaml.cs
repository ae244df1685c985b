using MelroNex.Models;
using MelroNex.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Prenota : ContentPage
    {
    }
}
