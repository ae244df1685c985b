/*
 * Compiled-XAML page that hands the hardware back button to its PrenotaSceltaPostazioneViewModel
 * binding context instead of using default navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelroNex.Models;
using Plugin.Calendars;
using MonkeyCache.FileStore;
using MelroNex.ViewModels;

namespace MelroNex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrenotaSceltaPostazioneConFoto : ContentPage
	{
        public PrenotaSceltaPostazioneConFoto()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaSceltaPostazioneViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not pop the page
            // itself.
            return true;
        }
    }
}
