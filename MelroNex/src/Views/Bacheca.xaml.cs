/*
 * Page code-behind that hands the hardware back button to BachecaViewModel.GoBack.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
	public partial class Bacheca : ContentPage
	{
		public Bacheca()
		{
			InitializeComponent();
		}

		protected override bool OnBackButtonPressed()
		{
			(this.BindingContext as BachecaViewModel).GoBack();

			// Returning true marks the press handled, so Xamarin.Forms skips its default
			// navigation.
			return true;
		}
	}
}
