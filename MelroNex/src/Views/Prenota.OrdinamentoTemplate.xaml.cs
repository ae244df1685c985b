/*
 * Builds in code the item template for a list of sort choices on the Prenota page. Each item is a
 * 120-wide grid with a small dot over a centred description, framed by thin white bars at its left
 * and right edges. All bindings read the item's own properties. The exception is the tap command,
 * which is looked up on the page's PrenotaViewModel and receives the tapped item as its parameter.
 */
using MelroNex.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class Prenota : ContentPage
    {
        /// <summary>
        /// The property returns a new DataTemplate on every read. The factory runs once per shown
        /// item, so each item gets its own grid and tap recognizer.
        /// </summary>
        private DataTemplate OrdinamentoItemTemplate => new DataTemplate(CreaOrdinamentoItem);

        private static object CreaOrdinamentoItem()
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
            // The item's binding context is the sort choice, so the command is found by walking up
            // to the first ancestor whose BindingContext is a PrenotaViewModel.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("CambiaOrdinamentoCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaViewModel))));
            // The path "." passes the whole bound item to the command.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            // A 5x5 view with a 2.5 corner radius draws a circle. It stays in row 0, so it sits
            // above the description.
            var sfera = new PancakeView
            {
                WidthRequest = 5,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            Grid.SetColumn(sfera, 1);
            sfera.SetBinding(VisualElement.BackgroundColorProperty, "ColoreSfera");
            grid.Children.Add(sfera);

            var separatoreSinistro = new BoxView
            {
                WidthRequest = 0.3,
                Margin = new Thickness(0, 2, 0, 2),
                Color = Color.White
            };
            // The left bar stays in column 0 and spans both rows. Its opacity follows the item's
            // Opacity.
            Grid.SetRowSpan(separatoreSinistro, 2);
            separatoreSinistro.SetBinding(VisualElement.OpacityProperty, "Opacity");
            grid.Children.Add(separatoreSinistro);

            var descrizione = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Row 1 is the star row, so the text fills the remaining height below the dot.
            Grid.SetRow(descrizione, 1);
            Grid.SetColumn(descrizione, 1);
            descrizione.SetBinding(Label.TextColorProperty, "ColorePeriodo");
            descrizione.SetBinding(Label.TextProperty, "Descrizione");
            grid.Children.Add(descrizione);

            var separatoreDestro = new BoxView
            {
                WidthRequest = 0.6,
                Margin = new Thickness(0, 2, 0, 2),
                Color = Color.White
            };
            // The right bar goes in column 2 and is twice as wide as the left one (0.6 against
            // 0.3).
            Grid.SetRowSpan(separatoreDestro, 2);
            Grid.SetColumn(separatoreDestro, 2);
            separatoreDestro.SetBinding(VisualElement.OpacityProperty, "Opacity");
            grid.Children.Add(separatoreDestro);

            return grid;
        }
    }
}
