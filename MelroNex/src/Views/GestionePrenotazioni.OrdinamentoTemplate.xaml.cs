/*
 * Builds, in code, the item template for a list of sorting options. Each item becomes a 120-wide
 * grid with a small coloured dot on top, a centred label below, and thin white bars on both sides
 * whose opacity follows the item. Tapping the grid sends the item to a command on the page's view
 * model.
 */
using MelroNex.ViewModels;
using Prism.Common;
using MelroNex.Models;
using MelroNex.Resources;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;

namespace MelroNex.Views
{
	public partial class GestionePrenotazioni : ContentPage
	{
		private DataTemplate CreateOrdinamentoTemplate()
		{
			// The factory runs once for each item shown, so every item gets its own controls,
			// bound to that item's BindingContext.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					RowSpacing = 0,
					ColumnSpacing = 0,
					WidthRequest = 120,
					Margin = new Thickness(0, 0, 0, 0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Star }
					}
				};

				var tap = new TapGestureRecognizer();
				// The item's own context has no such command, so the binding walks up to the first
				// ancestor whose BindingContext is a GestionePrenotazioniViewModel.
				tap.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("SelectOrdinamentoCommand",
						source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(GestionePrenotazioniViewModel))));
				// "." passes the whole tapped item as the command parameter.
				tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				grid.GestureRecognizers.Add(tap);

				// The 2.5 radius is half of the 5-unit side, so the box draws as a circle.
				var sfera = new Xamarin.Forms.PancakeView.PancakeView
				{
					WidthRequest = 5,
					HeightRequest = 5,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					CornerRadius = new CornerRadius(2.5)
				};
				Grid.SetColumn(sfera, 1);
				sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
				grid.Children.Add(sfera);

				var separatoreSinistro = new BoxView
				{
					WidthRequest = 0.3,
					Margin = new Thickness(0, 2, 0, 2),
					Color = Color.White
				};
				// Spanning both rows makes the left bar, in the default column 0, run the full
				// height.
				Grid.SetRowSpan(separatoreSinistro, 2);
				separatoreSinistro.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
				grid.Children.Add(separatoreSinistro);

				var descrizione = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(descrizione, 1);
				Grid.SetColumn(descrizione, 1);
				descrizione.SetBinding(Label.TextColorProperty, new Binding("ColorePeriodo"));
				descrizione.SetBinding(Label.TextProperty, new Binding("Descrizione"));
				grid.Children.Add(descrizione);

				var separatoreDestro = new BoxView
				{
					WidthRequest = 0.6,
					Margin = new Thickness(0, 2, 0, 2),
					Color = Color.White
				};
				// Column 2 puts this bar on the right edge, sized by its own 0.6 width.
				Grid.SetRowSpan(separatoreDestro, 2);
				Grid.SetColumn(separatoreDestro, 2);
				separatoreDestro.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
				grid.Children.Add(separatoreDestro);

				return grid;
			});
		}
	}
}
