using MelroNex.Extensions;
using MelroNex.Models;
using MelroNex.Services;
using MelroNex.ViewModels;
using Xamarin.Forms;
using static MelroNex.Services.Settings;
 
namespace MelroNex.Views
{
    public partial class About : ContentPage
    {
        public About()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
