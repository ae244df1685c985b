/*
 * Builds in code the row shown for each subscription in the page's list. Each row is a swipe
 * container around a three-column, four-row grid that shows the item's description, date, total
 * and used quantities, two translated headings and a separator line. The labels read the item
 * through the binding context the list gives each row. A tap on the grid hands the item to a
 * command on the page's view model. The template loader calls the static builder once per row, so
 * no two rows share controls.
 */
using MelroNex.Helpers;
using MelroNex.ViewModels;
using MelroNex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class ElencoAbbonamenti : ContentPage
    {
        /// <summary>
        /// The list's item template loader: each item gets a new row from CreaElementoAbbonamento.
        /// </summary>
        private sealed class AbbonamentoTemplate
        {
            /// <summary>
            /// The template, then its holders from the list up to the page, as the page sets them.
            /// </summary>
            internal object[] parentValues;
            internal ElencoAbbonamenti root;

            /// <summary>
            /// Each call returns a brand-new view tree, returned as object so it can serve as the
            /// template's content.
            /// </summary>
            internal object LoadDataTemplate() => CreaElementoAbbonamento();
        }

        /// <summary>
        /// No item is passed in: every value reaches the controls later through bindings against
        /// the row's inherited BindingContext.
        /// </summary>
        private static View CreaElementoAbbonamento()
        {
            var swipeView = new SwipeView
            {
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            // These attached values take effect only if the returned view is placed inside a Grid.
            Grid.SetRow(swipeView, 0);
            Grid.SetRowSpan(swipeView, 2);

            var grid = new Grid
            {
                ColumnSpacing = 10,
                Margin = new Thickness(0, 0, 0, 0),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, Auto, Auto"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto, Auto, Auto")
            };

            var tap = new TapGestureRecognizer();
            // The row's own context is the item, so the command is found by walking up to the
            // first ancestor whose BindingContext is an ElencoAbbonamentiViewModel.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelezionaAbbonamentoDaModificareCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ElencoAbbonamentiViewModel))));
            // "." binds the parameter to the whole item, so the command receives the tapped
            // subscription itself.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            var descrizione = new Label
            {
                Margin = new Thickness(0, 0, 0, 5),
                VerticalTextAlignment = TextAlignment.End,
                Opacity = 0.8
            };
            Grid.SetRow(descrizione, 1);
            // Dynamic resources are looked up by key and re-applied if the resource under that key
            // changes.
            descrizione.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            descrizione.SetDynamicResource(Label.TextColorProperty, "ColoreTesto");
            descrizione.SetBinding(Label.TextProperty, new Binding("DescrizionePrestazione"));
            grid.Children.Add(descrizione);

            var data = new Label
            {
                Margin = new Thickness(0, 0, 0, 5),
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(data, 2);
            data.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            data.SetDynamicResource(Label.TextColorProperty, "ColoreTesto");
            // The format keeps only the calendar date as two-digit day, two-digit month and
            // four-digit year, dropping any time of day.
            data.SetBinding(Label.TextProperty, new Binding("DataOra", stringFormat: "{0:dd/MM/yyyy}"));
            grid.Children.Add(data);

            var titoloTotale = new Label
            {
                Margin = new Thickness(0, 10, 10, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Opacity = 0.8
            };
            Grid.SetColumn(titoloTotale, 1);
            titoloTotale.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            titoloTotale.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            // The translate extension is used outside XAML, so it gets no service provider, and
            // the binding it returns is set like any other.
            titoloTotale.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Totale" }).ProvideValue(null));
            grid.Children.Add(titoloTotale);

            var quantita = new Label
            {
                Margin = new Thickness(0, 0, 10, 5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(quantita, 1);
            Grid.SetColumn(quantita, 1);
            quantita.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            quantita.SetDynamicResource(Label.TextColorProperty, "ColoreTesto");
            quantita.SetBinding(Label.TextProperty, new Binding("Quantita"));
            grid.Children.Add(quantita);

            var titoloUtilizzato = new Label
            {
                Margin = new Thickness(0, 10, 10, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Opacity = 0.8
            };
            // The "Utilizzato" heading and its value share column 2, mirroring the total pair in
            // column 1.
            Grid.SetColumn(titoloUtilizzato, 2);
            titoloUtilizzato.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            titoloUtilizzato.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            titoloUtilizzato.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Utilizzato" }).ProvideValue(null));
            grid.Children.Add(titoloUtilizzato);

            var quantitaConsumata = new Label
            {
                Margin = new Thickness(0, 0, 10, 5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(quantitaConsumata, 1);
            Grid.SetColumn(quantitaConsumata, 2);
            quantitaConsumata.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            quantitaConsumata.SetDynamicResource(Label.TextColorProperty, "ColoreTesto");
            quantitaConsumata.SetBinding(Label.TextProperty, new Binding("QuantitaConsumata"));
            grid.Children.Add(quantitaConsumata);

            var separatore = new BoxView
            {
                HeightRequest = 0.5
            };
            // Row 3 spans all three columns, so the 0.5-high box draws a thin line across the full
            // row width.
            Grid.SetRow(separatore, 3);
            Grid.SetColumnSpan(separatore, 3);
            separatore.SetDynamicResource(BoxView.ColorProperty, "PrimaryColor");
            grid.Children.Add(separatore);

            // No swipe items are added, so the grid is the row's only visible content.
            swipeView.Content = grid;
            return swipeView;
        }
    }
}
