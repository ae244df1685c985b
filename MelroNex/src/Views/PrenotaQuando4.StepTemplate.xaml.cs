/*
 * Builds, in code, the item template for a row of booking steps: each item is a 100-wide grid with
 * a thin coloured bar above a caption of up to two lines. Bar and caption bind to a Step, while
 * the caption's font and colour come from resources.
 */
using MelroNex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlFilePath("Views\\Prenotazione\\PrenotaQuando4.xaml")]
    public partial class PrenotaQuando4 : ContentPage
    {
        private DataTemplate CreateStepTemplate()
        {
            // The factory runs once per item, so each step gets its own grid, bar and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 100,
                    Margin = new Thickness(0, 0, 0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    }
                };

                var line = new BoxView
                {
                    HeightRequest = 2
                };
                Grid.SetRow(line, 0);
                // The bar's look comes only from the bound Step, so changing its Opacity or Colore
                // restyles that bar.
                line.SetBinding(VisualElement.OpacityProperty, nameof(Step.Opacity));
                line.SetBinding(BoxView.ColorProperty, nameof(Step.Colore));
                grid.Children.Add(line);

                var label = new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = (OnPlatform<string>)GetStaticResource("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    TextColor = (Color)GetStaticResource("Giallo")
                };
                Grid.SetRow(label, 1);
                label.SetBinding(Label.TextProperty, nameof(Step.Descrizione));
                grid.Children.Add(label);

                return grid;
            });
        }

        private object GetStaticResource(string key)
        {
            // The page's own dictionary wins. A key missing there is taken from the application's
            // resources, where a missing key throws instead of returning null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
