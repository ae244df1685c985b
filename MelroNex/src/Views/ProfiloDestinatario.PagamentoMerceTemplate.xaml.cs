/*
 * Builds, in code, the cell view for one payment entry in a list on the recipient profile page: a
 * three-column grid with a coloured dot, a centred description and a thin vertical bar on each
 * side. Colours, text and opacity come from bindings on the item, while the tap command comes from
 * the page's view model. Fixed resources such as the bar colour and font are looked up through
 * FindResource, which searches parentValues in order before the application-wide resources.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views {
    public partial class ProfiloDestinatario : global::Xamarin.Forms.ContentPage {

        private sealed partial class PagamentoMerceTemplate
        {
            /// <summary>
            /// Returns a fresh Grid on each call, so every item gets its own view tree and its own
            /// tap recognizer.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var layout = new Grid
                {
                    RowSpacing = 0d,
                    ColumnSpacing = 0d,
                    WidthRequest = 120d,
                    HeightRequest = 0d,
                    Margin = new Thickness(0d, 0d, 0d, 0d)
                };
                // Column 0 and column 2 are Auto and hold only the side bars, so they are as wide
                // as those bars; the Star column in between takes the rest of the 120-unit width
                // for the dot and the text.
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var tap = new TapGestureRecognizer();
                // The relative source walks up to the nearest ancestor whose BindingContext is a
                // ProfiloDestinatarioViewModel, so the command is found on the page's view model
                // rather than on the item, and the item itself is passed as the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectPagamentoMerceCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProfiloDestinatarioViewModel))));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                layout.GestureRecognizers.Add(tap);

                var sfera = new global::Xamarin.Forms.PancakeView.PancakeView
                {
                    WidthRequest = 5d,
                    HeightRequest = 5d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
                // A radius of 2.5 is half of the 5-by-5 size, which makes the dot a circle.
                sfera.SetValue(global::Xamarin.Forms.PancakeView.PancakeView.CornerRadiusProperty, new CornerRadius(2.5));
                layout.Children.Add(sfera);

                var stanghettaSinistra = new BoxView
                {
                    WidthRequest = 0.3,
                    Margin = new Thickness(0d, 2d, 0d, 2d)
                };
                // With no column set, the left bar stays in column 0 and, by spanning both rows,
                // runs the full height of the cell.
                Grid.SetRowSpan(stanghettaSinistra, 2);
                stanghettaSinistra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
                stanghettaSinistra.Color = (Color)FindResource("ColoreStanghetta");
                layout.Children.Add(stanghettaSinistra);

                var descrizione = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(descrizione, 1);
                Grid.SetColumn(descrizione, 1);
                // The resource is stored as an OnPlatform<string>, and this cast turns it into the
                // font name for the running platform.
                descrizione.FontFamily = (OnPlatform<string>)FindResource("HelveticaNeue");
                descrizione.SetBinding(Label.TextColorProperty, new Binding("ColorePeriodo"));
                descrizione.SetBinding(Label.TextProperty, new Binding("Descrizione"));
                layout.Children.Add(descrizione);

                var stanghettaDestra = new BoxView
                {
                    WidthRequest = 0.6,
                    Margin = new Thickness(0d, 2d, 0d, 2d)
                };
                Grid.SetRowSpan(stanghettaDestra, 2);
                Grid.SetColumn(stanghettaDestra, 2);
                stanghettaDestra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
                stanghettaDestra.Color = (Color)FindResource("ColoreStanghetta");
                layout.Children.Add(stanghettaDestra);

                return layout;
            }

            /// <summary>
            /// Checks each entry of parentValues in order, first a VisualElement's own Resources
            /// and then a plain ResourceDictionary, and returns the first match, so a nearer entry
            /// shadows the same key further out.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return value;
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object entry))
                        return entry;
                }
                // Falls back to the application's resources only when no entry in parentValues
                // holds the key.
                return Application.Current.Resources[key];
            }
        }
    }
}
