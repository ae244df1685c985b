/*
 * Page that hands the hardware back press to its bound view model's GoBack and forces a garbage
 * collection whenever it leaves the screen.
 */
using MelroNex.ViewModels;
using System;
using Xamarin.Forms;

namespace MelroNex.Views
{
	public partial class ElencoAbbonamenti : ContentPage
	{
		public ElencoAbbonamenti ()
		{
			InitializeComponent ();
		}

        protected override bool OnBackButtonPressed()
        {
			(BindingContext as ElencoAbbonamentiViewModel).GoBack();
			// Returning true marks the press as handled, so the platform does not pop the page
			// itself.
			return true;
        }

        protected override void OnDisappearing()
        {
			base.OnDisappearing();
			GC.Collect();
        }

    }
}
