/*
 * Sends the About page's hardware back press to its view model's GoBack.
 */
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using MelroNex.ViewModels;
using Xamarin.Forms.Xaml;
using MelroNex.Models;
using MelroNex.Services;

namespace MelroNex.Views
{
    public partial class About : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as AboutViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms skips its default back
            // navigation.
            return true;
        }
    }
}
