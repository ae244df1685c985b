/*
 * Builds in code the grid that shows one gift card item: a translated "total" caption and amount,
 * a translated "used" caption and amount, and a thin separator line beneath them. Each amount is
 * bound to a string property of the item's binding context, with a euro sign appended. The
 * captions come from TranslateExtension, used as a binding source. A tap recognizer reaches up to
 * the page's view model for its command and passes the item along.
 */
using MelroNex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views {
    public partial class ElencoGiftCard : ContentPage {
        /// <summary>
        /// Each call creates new views, so one returned grid serves one item, and only application
        /// resources are shared. The resource lookups are cast directly, so a missing key or a
        /// wrong type throws while the grid is being built.
        /// </summary>
        public Grid LoadDataTemplate()
        {
            var labelTotale = new Label {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.End,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Opacity = 0.8,
                TextColor = (Color)Application.Current.Resources["PrimaryColor"],
            };
            Grid.SetColumn(labelTotale, 0);
            // The extension runs outside XAML with no service provider, and its result is cast to
            // BindingBase, so it must return a binding or the cast throws.
            labelTotale.SetBinding(Label.TextProperty,
                ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Totale" }).ProvideValue(null));

            var importoTotale = new Label {
                Margin = new Thickness(0, 10, 0, 10),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                TextColor = (Color)Application.Current.Resources["ColoreTesto"],
            };
            Grid.SetColumn(importoTotale, 1);
            // For example, an ImportoTotaleStringa of "25,00" is shown as "25,00 €".
            importoTotale.SetBinding(Label.TextProperty, new Binding("ImportoTotaleStringa", stringFormat: "{0} €"));

            var labelUtilizzato = new Label {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Opacity = 0.8,
                TextColor = (Color)Application.Current.Resources["PrimaryColor"],
            };
            Grid.SetColumn(labelUtilizzato, 2);
            labelUtilizzato.SetBinding(Label.TextProperty,
                ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Utilizzato" }).ProvideValue(null));

            // The extra right margin of 20 applies only to the last column.
            var importoConsumato = new Label {
                Margin = new Thickness(0, 10, 20, 10),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                TextColor = (Color)Application.Current.Resources["ColoreTesto"],
            };
            Grid.SetColumn(importoConsumato, 3);
            importoConsumato.SetBinding(Label.TextProperty, new Binding("ImportoConsumatoStringa", stringFormat: "{0} €"));

            var separatore = new BoxView
            {
                HeightRequest = 0.5,
            };
            // Row 1 spans all four columns, so the line runs the full width under the captions and
            // amounts.
            Grid.SetRow(separatore, 1);
            Grid.SetColumnSpan(separatore, 4);
            // As a dynamic resource, this colour follows later changes to PrimaryColor. The other
            // colours are read once, at build time.
            separatore.SetDynamicResource(BoxView.ColorProperty, "PrimaryColor");

            var cella = new Grid
            {
                ColumnSpacing = 10,
                Margin = new Thickness(20, 5, 20, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                    {
                        new ColumnDefinition {
                            // The star column takes the leftover width, and its end-aligned
                            // caption sits next to the first amount. The other three columns size
                            // to their content.
                            Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition {
                            Width = GridLength.Auto },
                        new ColumnDefinition {
                            Width = GridLength.Auto },
                        new ColumnDefinition {
                            Width = GridLength.Auto }
                    },
                RowDefinitions =
                    {
                        new RowDefinition {
                            Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition {
                            Height = new GridLength(1, GridUnitType.Auto) }
                    },
                Children =
                    {
                        labelTotale,
                        importoTotale,
                        labelUtilizzato,
                        importoConsumato,
                        separatore
                    }
            };
            // A tap on the card runs the page's SelezionaGiftCardCommand with the card, as the
            // subscriptions' rows do.
            var tap = new TapGestureRecognizer();
            // The command resolves only once the grid sits under an ancestor whose BindingContext
            // is an ElencoGiftCardViewModel. Before that it stays unset.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelezionaGiftCardCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModels.ElencoGiftCardViewModel))));
            // "." passes the binding context itself, the gift card item, as the parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cella.GestureRecognizers.Add(tap);
            return cella;
        }
    }
}
