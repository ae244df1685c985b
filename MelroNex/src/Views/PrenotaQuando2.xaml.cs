/*
 * Builds the item template for a row of steps, where each step is a thin coloured bar above a
 * short centred caption. Bar opacity, bar colour and caption text bind to the item's Opacity,
 * Colore and Descrizione. The font and text colour come from GetResource, which checks the page's
 * own resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfCalendar.XForms;
using System.Timers;
using Xamarin.Essentials;
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.ViewModels;
using Unity;
using Unity.Resolution;

namespace MelroNex.Views
{
    public partial class PrenotaQuando2 : ContentPage
    {
        private DataTemplate CreateStepTemplate()
        {
            // The factory runs once for each item, so every item gets its own grid, bar and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 100,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // The Auto row takes the bar's 2-unit height, and the star row gives the caption
                // the rest.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var bar = new BoxView { HeightRequest = 2 };
                Grid.SetRow(bar, 0);
                bar.SetBinding(VisualElement.OpacityProperty, "Opacity");
                bar.SetBinding(BoxView.ColorProperty, "Colore");
                grid.Children.Add(bar);

                var label = new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = (string)GetResource("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    TextColor = (Color)GetResource("Giallo")
                };
                Grid.SetRow(label, 1);
                label.SetBinding(Label.TextProperty, "Descrizione");
                grid.Children.Add(label);

                return grid;
            });
        }

        private object GetResource(string key)
        {
            // A key in the page's resources overrides the same key in the application's.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
