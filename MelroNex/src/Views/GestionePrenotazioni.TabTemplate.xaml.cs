/*
 * Builds the item template for a tab-like strip: each item becomes a 120-wide grid showing a small
 * colored dot above a centered text, framed by thin white vertical lines on the left and right.
 * Every visual property is bound to the item itself (ColoreSfera, Opacity, ColorePeriodo,
 * Descrizione), so the item type must expose those names. A tap on the whole cell runs a command
 * on the page's view model and passes it the tapped item.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace MelroNex.Views
{
    public partial class GestionePrenotazioni : ContentPage
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs once per realized item, so each cell gets its own grid,
            // controls and gesture recognizer.
            return new DataTemplate(() =>
            {
                // The outer Auto columns shrink to the separator widths (0.3 and 0.6), leaving the
                // Star middle column the rest of the 120. Auto row 0 holds the 5-high dot, and
                // Star row 1 holds the text.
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
                        new RowDefinition { Height = GridLength.Star },
                    },
                };

                var tap = new TapGestureRecognizer();
                // The command lives on the page view model, not on the item, so the binding walks
                // up to the first ancestor context of that type. The "." binding then hands over
                // the item as the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectSceltaViewCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(GestionePrenotazioniViewModel))));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tap);

                // A corner radius of 2.5, half the 5-unit size, turns the square into a circle.
                var sfera = new PancakeView
                {
                    WidthRequest = 5,
                    HeightRequest = 5,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = new CornerRadius(2.5)
                };
                // The row is left at its default of 0, so the dot sits top-center above the text.
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));

                grid.Children.Add(sfera);

                var boxA = new BoxView
                {
                    WidthRequest = 0.3,
                    Margin = new Thickness(0, 2, 0, 2),
                    Color = Color.White
                };
                // With the column left at 0, this line is the left edge spanning both rows.
                Grid.SetRowSpan(boxA, 2);
                boxA.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
                grid.Children.Add(boxA);

                var periodo = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(periodo, 1);
                Grid.SetColumn(periodo, 1);
                periodo.SetBinding(Label.TextColorProperty, new Binding("ColorePeriodo"));
                periodo.SetBinding(Label.TextProperty, new Binding("Descrizione"));
                grid.Children.Add(periodo);

                var boxB = new BoxView
                {
                    WidthRequest = 0.6,
                    Margin = new Thickness(0, 2, 0, 2),
                    Color = Color.White
                };
                Grid.SetRowSpan(boxB, 2);
                // The right edge line is 0.6 wide, twice the left one.
                Grid.SetColumn(boxB, 2);
                boxB.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
                grid.Children.Add(boxB);

                return grid;
            });
        }
    }
}
