/*
 * Builds the item template for a step indicator, where each item is a two-row grid with a thin
 * coloured line above a centred caption, bound to a Step's Opacity, Colore and Descrizione. Font
 * and colour come from FindStaticResource, which looks in the page's resources before the
 * application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;
using MelroNex.Behaviors;
using ImageCircle.Forms.Plugin.Abstractions;

using MelroNex.Models;
using MelroNex.ViewModels;
using MelroNex.Converters;
using FFImageLoading.Transformations;
using Syncfusion.XForms.Buttons;
using MelroNex.Helpers;
using FFImageLoading.Forms;
using Xamarin.Essentials;

namespace MelroNex.Views
{
    public partial class Prenota : Xamarin.Forms.ContentPage
    {

		private DataTemplate CreateStepTemplate()
		{
			// The factory runs once per item, so each step gets its own grid and controls.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					RowSpacing = 0d,
					ColumnSpacing = 0d,
					WidthRequest = 100d,
					Margin = new Thickness(0d, 0d, 0d, 0d)
				};
				// The Auto row shrinks to the 2-unit line, and the star row gives the caption the
				// remaining height.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				var line = new BoxView
				{
					HeightRequest = 2d
				};
				Grid.SetRow(line, 0);
				line.SetBinding(BoxView.OpacityProperty, nameof(Step.Opacity));
				line.SetBinding(BoxView.ColorProperty, nameof(Step.Colore));
				grid.Children.Add(line);

				var description = new Label
				{
					Margin = new Thickness(0d, 5d, 0d, 0d),
					HorizontalTextAlignment = TextAlignment.Center,
					FontFamily = (string)FindStaticResource("HelveticaNeue"),
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					LineBreakMode = LineBreakMode.TailTruncation,
					MaxLines = 2,
					TextColor = (Color)FindStaticResource("Giallo")
				};
				Grid.SetRow(description, 1);
				description.SetBinding(Label.TextProperty, nameof(Step.Descrizione));
				grid.Children.Add(description);

				return grid;
			});
		}

		private object FindStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			// A key missing from both dictionaries makes this indexer throw.
			return Xamarin.Forms.Application.Current.Resources[key];
		}
    }
}
