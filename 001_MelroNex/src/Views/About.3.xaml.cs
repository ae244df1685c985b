using MelroNex.Models;
using MelroNex.Services;
using MelroNex.ViewModels;
using Xamarin.Forms;
 
namespace MelroNex.Views
{
    public partial class About : ContentPage
    {
    }
}
