/*
 * Builds a data template of plain white shapes with no bindings: a 40-unit circle on the left and
 * two thin bars stacked to its right, laid out in a two-column, two-row grid.
 */
using MelroNex.Models;
using MelroNex.ViewModels;
using Plugin.Calendars;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SceltaBarbiere : ContentPage
    {
        private static DataTemplate CreaTemplateCaricamento()
        {
            // The factory lambda runs each time the template is instantiated, so every item gets
            // its own grid and views rather than sharing them.
            return new DataTemplate(() =>
            {
                var griglia = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 5,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                // The fixed 40-unit first column matches the circle's size, while the star column
                // gives the bars all remaining width.
                griglia.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                griglia.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                griglia.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                griglia.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // A corner radius of 20, half of the 40-unit side, rounds the square into a
                // circle.
                var cerchio = new BoxView
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White,
                    CornerRadius = new CornerRadius(20)
                };
                // The circle stays in row 0, column 0 by default and spans both auto rows, so it
                // sits beside both bars.
                Grid.SetRowSpan(cerchio, 2);
                griglia.Children.Add(cerchio);

                var primaRiga = new BoxView
                {
                    HeightRequest = 10,
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White
                };
                Grid.SetColumn(primaRiga, 1);
                griglia.Children.Add(primaRiga);

                var secondaRiga = new BoxView
                {
                    HeightRequest = 10,
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White
                };
                // Row 1, column 1 places this bar directly beneath the first one.
                Grid.SetRow(secondaRiga, 1);
                Grid.SetColumn(secondaRiga, 1);
                griglia.Children.Add(secondaRiga);

                return griglia;
            });
        }
    }
}
