/*
 * Builds one cell of the ordering selector in code for the SceltaBarbiere page. The cell is a grid
 * holding a small coloured dot, a centred period label and a thin vertical bar at each side, all
 * bound to the cell's own item. Tapping the cell sends that item to SelectOrdinamentoCommand on
 * the nearest ancestor whose binding context is a SceltaBarbiereViewModel. Colours and fonts come
 * from TrovaRisorsa, which checks the page's resources before the application's.
 */
using MelroNex.ViewModels;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;


namespace MelroNex.Views
{
    public partial class SceltaBarbiere : global::Xamarin.Forms.ContentPage
    {
        internal global::Xamarin.Forms.Grid CellaOrdinamento;

        private View CreaCellaPeriodo()
        {
            // The side columns size to the bars and the middle column takes the rest. The dot sits
            // in the auto-height top row and the label in the star row below it.
            var cella = new Grid
            {
                RowSpacing = 0d,
                ColumnSpacing = 0d,
                HeightRequest = 0d,
                Margin = new Thickness(0d, 0d, 0d, 0d),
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

            var tocco = new TapGestureRecognizer();
            // A relative source is needed because the cell's binding context is the item, not the
            // view model.
            tocco.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectOrdinamentoCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SceltaBarbiereViewModel))));
            // The "." path passes the whole item as the command parameter.
            tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cella.GestureRecognizers.Add(tocco);

            // A corner radius of half the 5-unit size (2.5) draws the view as a circle.
            var sfera = new PancakeView
            {
                WidthRequest = 5d,
                HeightRequest = 5d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            Grid.SetColumn(sfera, 1);
            sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
            cella.Children.Add(sfera);

            var stanghettaSinistra = new BoxView
            {
                WidthRequest = 0.3,
                Margin = new Thickness(0d, 2d, 0d, 2d)
            };
            // With no column set it stays in column 0, and spanning both rows gives it the full
            // cell height.
            Grid.SetRowSpan(stanghettaSinistra, 2);
            stanghettaSinistra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
            // The unboxing cast fails if the resource is missing or is not a Color.
            stanghettaSinistra.Color = (Color)TrovaRisorsa("ColoreStanghetta");
            cella.Children.Add(stanghettaSinistra);

            var periodo = new Label
            {
                Margin = new Thickness(15d, 0d, 15d, 0d),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)TrovaRisorsa("HelveticaNeue"),
                FontSize = 13d
            };
            Grid.SetRow(periodo, 1);
            Grid.SetColumn(periodo, 1);
            periodo.SetBinding(Label.TextColorProperty, new Binding("ColorePeriodo"));
            periodo.SetBinding(Label.TextProperty, new Binding("Periodo"));
            cella.Children.Add(periodo);

            var stanghettaDestra = new BoxView
            {
                WidthRequest = 0.6,
                Margin = new Thickness(0d, 2d, 0d, 2d)
            };
            Grid.SetRowSpan(stanghettaDestra, 2);
            Grid.SetColumn(stanghettaDestra, 2);
            stanghettaDestra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
            stanghettaDestra.Color = (Color)TrovaRisorsa("ColoreStanghetta");
            cella.Children.Add(stanghettaDestra);

            return cella;
        }

        private object TrovaRisorsa(string chiave)
        {
            // Page resources win over application ones when both define the key. A key in neither
            // reaches the application dictionary's indexer.
            if (Resources != null && Resources.TryGetValue(chiave, out var valore))
                return valore;
            return Application.Current.Resources[chiave];
        }
    }
}
