/*
 * Builds, in code, the view for one line of a document in the detail page's list: a four-row,
 * five-column Grid. The quantity and description sit on the left across the first three rows, and
 * on the right are three rows for price, discount and amount, each with a caption, a unit symbol
 * and a bound value, then a thin separator under everything. Values come from bindings to
 * Quantita, Descrizione, Prezzo, Sconto and Importo on the row's binding context, and fonts and
 * caption colour come from dynamic resources. Each call to LoadDataTemplate builds a new tree, so
 * no row shares views with another.
 */
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class DettaglioDocumento : ContentPage
    {
        private sealed partial class RigaDocumentoTemplate
        {
            /// <summary>
            /// The template, then its holders from the list up to the page, as the page sets them.
            /// </summary>
            internal object[] parentValues;
            internal DettaglioDocumento root;

            /// <summary>
            /// Builds the grid and returns it typed as object; nothing is cached, so two calls give
            /// two independent sets of views.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Columns 0, 2 and 3 size to their content, column 1 takes whatever width is left,
                // and column 4 is fixed at 50 so the values line up from row to row. For example,
                // in a 360-wide row with a 30-wide quantity, 50-wide captions and 15-wide symbols,
                // the description column gets 360 - 30 - 50 - 15 - 50 = 215. The bottom margin of
                // 5 spaces consecutive rows apart.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 0, 0, 5),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(50) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // Named sizes depend on the platform, so they are read once here and shared by the
                // smaller labels below.
                double small = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                double micro = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

                // The quantity uses a fixed size of 25 rather than a named size, and its row span
                // of 3 centres it against the price, discount and amount rows.
                var quantita = new Label
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 25,
                    TextColor = Color.White
                };
                // The font follows whatever resource has this key, so a change to that resource
                // restyles every row already built.
                quantita.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                // The path resolves against the row's BindingContext, which the list sets; until
                // then the label shows nothing from the data.
                quantita.SetBinding(Label.TextProperty, "Quantita");
                Grid.SetRowSpan(quantita, 3);
                Grid.SetColumn(quantita, 0);
                grid.Children.Add(quantita);

                // The 10-unit side margins keep the description clear of the quantity and of the
                // captions in column 2.
                var descrizione = new Label
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = small,
                    TextColor = Color.White
                };
                descrizione.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                descrizione.SetBinding(Label.TextProperty, "Descrizione");
                Grid.SetRowSpan(descrizione, 3);
                Grid.SetColumn(descrizione, 1);
                grid.Children.Add(descrizione);

                // With no row set, the caption lands in row 0. Its colour comes from a resource,
                // unlike the values, which are fixed white.
                var etichettaPrezzo = new Label
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = micro,
                    Text = "Prezzo"
                };
                etichettaPrezzo.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                etichettaPrezzo.SetDynamicResource(Label.TextColorProperty, "ColoreTestiOro");
                Grid.SetColumn(etichettaPrezzo, 2);
                grid.Children.Add(etichettaPrezzo);

                // This symbol sits between the caption and the value in the auto-sized column 3.
                var valutaPrezzo = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = micro,
                    TextColor = Color.White,
                    Text = "€"
                };
                valutaPrezzo.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                Grid.SetColumn(valutaPrezzo, 3);
                grid.Children.Add(valutaPrezzo);

                // The left and right margins of 5 leave 40 of the column's fixed 50 units for the
                // price text itself.
                var prezzo = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = micro,
                    TextColor = Color.White
                };
                prezzo.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                prezzo.SetBinding(Label.TextProperty, "Prezzo");
                Grid.SetColumn(prezzo, 4);
                grid.Children.Add(prezzo);

                // This caption and the two labels after it form row 1, mirroring the price row's
                // layout.
                var etichettaSconto = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = micro,
                    Text = "Sconto"
                };
                etichettaSconto.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                etichettaSconto.SetDynamicResource(Label.TextColorProperty, "ColoreTestiOro");
                Grid.SetRow(etichettaSconto, 1);
                Grid.SetColumn(etichettaSconto, 2);
                grid.Children.Add(etichettaSconto);

                var percentualeSconto = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = micro,
                    TextColor = Color.White,
                    Text = "%"
                };
                percentualeSconto.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                Grid.SetRow(percentualeSconto, 1);
                Grid.SetColumn(percentualeSconto, 3);
                grid.Children.Add(percentualeSconto);

                // Like the price, this value gets the 40 units left in column 4 after its margins.
                var sconto = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = micro,
                    TextColor = Color.White
                };
                sconto.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                sconto.SetBinding(Label.TextProperty, "Sconto");
                Grid.SetRow(sconto, 1);
                Grid.SetColumn(sconto, 4);
                grid.Children.Add(sconto);

                // This caption and the two labels after it form row 2, with the same caption,
                // symbol and value layout.
                var etichettaImporto = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = micro,
                    Text = "Importo"
                };
                etichettaImporto.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                etichettaImporto.SetDynamicResource(Label.TextColorProperty, "ColoreTestiOro");
                Grid.SetRow(etichettaImporto, 2);
                Grid.SetColumn(etichettaImporto, 2);
                grid.Children.Add(etichettaImporto);

                var valutaImporto = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = micro,
                    TextColor = Color.White,
                    Text = "€"
                };
                valutaImporto.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                Grid.SetRow(valutaImporto, 2);
                Grid.SetColumn(valutaImporto, 3);
                grid.Children.Add(valutaImporto);

                // Unlike the price and discount values, this one is pinned to the start of its 40
                // usable units.
                var importo = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = micro,
                    TextColor = Color.White
                };
                importo.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                importo.SetBinding(Label.TextProperty, "Importo");
                Grid.SetRow(importo, 2);
                Grid.SetColumn(importo, 4);
                grid.Children.Add(importo);

                // The separator is half a unit tall, with a fixed colour rather than a resource.
                // VerticalOptions.End with a top margin of 5 puts it at the bottom of row 3, below
                // the amount row.
                var separatore = new BoxView
                {
                    HeightRequest = 0.5,
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Color = Color.FromRgb(193, 149, 86)
                };
                Grid.SetRow(separatore, 3);
                // Spanning all five columns draws the line across the full width of the row.
                Grid.SetColumnSpan(separatore, 5);
                grid.Children.Add(separatore);

                // The grid has no binding source yet; its values appear once the list assigns the
                // item as BindingContext.
                return grid;
            }
        }
    }
}
