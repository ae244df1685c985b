using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class About : ContentPage
    {
    }
}
