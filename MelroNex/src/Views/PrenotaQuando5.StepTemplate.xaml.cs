/*
 * Supplies the per-item visual for steps: each item becomes a fixed-width two-row grid with a thin
 * bar bound to Colore and Opacity above a caption bound to Descrizione.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelroNex.Models;
using Xamarin.Essentials;
using MelroNex.ViewModels;

namespace MelroNex.Views
{
    public partial class PrenotaQuando5 : ContentPage
    {
		DataTemplate stepTemplate = new DataTemplate(() =>
		{
			#region DataTemplate
			// Row 0 sizes to the 2-unit bar, and row 1 takes the remaining height for the caption.
			var gridTemplate = new Grid() { ColumnSpacing = 0, RowSpacing = 0, WidthRequest = 100, Margin = new Thickness(0, 0, 0, 0), RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star }, }, };

			var boxView = new BoxView() { HeightRequest = 2 };
			boxView.SetBinding(VisualElement.OpacityProperty, "Opacity");
			boxView.SetBinding(BoxView.ColorProperty, "Colore");
			gridTemplate.Children.Add(boxView, 0, 0);

			// Font and colour are read from application resources each time an item is built, so
			// both keys must exist.
			var label = new Label() {
				Margin = new Thickness(0,5,0,0),
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				LineBreakMode = LineBreakMode.TailTruncation,
				MaxLines = 2,
				TextColor = (Color)Application.Current.Resources["Giallo"],
			};
			label.SetBinding(Label.TextProperty, "Descrizione");
			gridTemplate.Children.Add(label, 0, 1);

			return gridTemplate;
			#endregion
		});
	}
}
