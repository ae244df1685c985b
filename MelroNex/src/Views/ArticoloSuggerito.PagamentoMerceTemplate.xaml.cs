/*
 * Builds one list item cell in code: a three-column, two-row grid with a thin bar on each side, a
 * small coloured dot above a centred description, and a tap that sends the item to the page view
 * model. Most visual values come from bindings on the item. The bar colour and label font are
 * looked up by key through TrovaRisorsa, which searches the parentValues elements before the
 * application resources.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class ArticoloSuggerito : global::Xamarin.Forms.ContentPage
    {
        private sealed partial class PagamentoMerceTemplate
        {
            /// <summary>
            /// Returns a fresh element tree on each call, so each list item gets its own grid and
            /// bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The Auto outer columns size to the bars, leaving the Star middle column for the
                // dot and text. The Auto top row holds the dot and the Star bottom row holds the
                // description.
                var griglia = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 120,
                    HeightRequest = 0,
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

                var tocco = new TapGestureRecognizer();
                // The command comes from the nearest ancestor whose binding context is an
                // ArticoloSuggeritoViewModel, not from the item itself. The "." binding passes the
                // whole item as the command parameter.
                tocco.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectPagamentoMerceCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ArticoloSuggeritoViewModel))));
                tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                griglia.GestureRecognizers.Add(tocco);

                var sfera = new PancakeView
                {
                    WidthRequest = 5,
                    HeightRequest = 5,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
                // A radius of 2.5, half the 5-unit width and height, turns the square into a
                // circle.
                sfera.CornerRadius = new CornerRadius(2.5);
                griglia.Children.Add(sfera);

                var stanghettaSinistra = new BoxView
                {
                    WidthRequest = 0.3,
                    Margin = new Thickness(0, 2, 0, 2)
                };
                // With no column set, the bar sits in column 0, and spanning both rows makes it
                // run the full cell height.
                Grid.SetRowSpan(stanghettaSinistra, 2);
                stanghettaSinistra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
                // The cast expects the resource to be a Color and throws InvalidCastException for
                // any other type.
                stanghettaSinistra.Color = (Color)TrovaRisorsa("ColoreStanghetta");
                griglia.Children.Add(stanghettaSinistra);

                var descrizione = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(descrizione, 1);
                Grid.SetColumn(descrizione, 1);
                descrizione.FontFamily = (OnPlatform<string>)TrovaRisorsa("HelveticaNeue");
                descrizione.SetBinding(Label.TextColorProperty, new Binding("ColorePeriodo"));
                descrizione.SetBinding(Label.TextProperty, new Binding("Descrizione"));
                griglia.Children.Add(descrizione);

                var stanghettaDestra = new BoxView
                {
                    WidthRequest = 0.6,
                    Margin = new Thickness(0, 2, 0, 2)
                };
                Grid.SetRowSpan(stanghettaDestra, 2);
                Grid.SetColumn(stanghettaDestra, 2);
                stanghettaDestra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
                stanghettaDestra.Color = (Color)TrovaRisorsa("ColoreStanghetta");
                griglia.Children.Add(stanghettaDestra);

                return griglia;
            }

            private object TrovaRisorsa(string chiave)
            {
                if (parentValues != null)
                {
                    foreach (var genitore in parentValues)
                    {
                        // The first element in parentValues that defines the key wins, so earlier
                        // elements override later ones and the application-level fallback.
                        if (genitore is VisualElement elemento && elemento.Resources != null && elemento.Resources.TryGetValue(chiave, out var valore))
                            return valore;
                    }
                }
                // Reached only when no element in parentValues defines the key, or when
                // parentValues is null.
                return Application.Current.Resources[chiave];
            }
        }
    }
}
