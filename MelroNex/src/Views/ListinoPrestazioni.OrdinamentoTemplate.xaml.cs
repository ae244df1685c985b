/*
 * Builds in code the item template for the ordering options of ListinoPrestazioni. Each item
 * becomes a grid with a thin white separator on each side. Between them sit a small coloured dot
 * above a centred description, all bound to properties of the Ordinamento item. Tapping anywhere
 * on the grid runs the page view model's selection command with that item. The label font comes
 * from TrovaRisorsa, which checks page resources before application ones.
 */
using MelroNex.Models;
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class ListinoPrestazioni : ContentPage
    {
        private DataTemplate CreaTemplateOrdinamento()
        {
            // The factory runs for each item the template realises, so every item gets its own
            // grid, gesture and children.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 120,
                    HeightRequest = 0,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // Columns are auto for the left separator, star for the content and auto for the
                // right separator. Rows are auto for the dot and star for the label.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var tap = new TapGestureRecognizer();
                // The item's binding context is the Ordinamento, so the command is looked up on
                // the nearest ancestor whose binding context is a ListinoPrestazioniViewModel. The
                // "." path then passes the tapped item itself as the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "SelectOrdinamentoCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ListinoPrestazioniViewModel))));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                grid.GestureRecognizers.Add(tap);

                // A 5 by 5 view with corner radius 2.5, half its side, is drawn as a circle.
                var sfera = new PancakeView
                {
                    WidthRequest = 5,
                    HeightRequest = 5,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = new CornerRadius(2.5)
                };
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, nameof(Ordinamento.ColoreSfera));
                grid.Children.Add(sfera);

                // No column is set, so it stays in column 0 and spans both rows.
                var separatoreSinistro = new BoxView
                {
                    WidthRequest = 0.3,
                    Margin = new Thickness(0, 2, 0, 2),
                    Color = Color.White
                };
                Grid.SetRowSpan(separatoreSinistro, 2);
                separatoreSinistro.SetBinding(VisualElement.OpacityProperty, nameof(Ordinamento.Opacity));
                grid.Children.Add(separatoreSinistro);

                var descrizione = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = (OnPlatform<string>)TrovaRisorsa("HelveticaNeue")
                };
                Grid.SetRow(descrizione, 1);
                Grid.SetColumn(descrizione, 1);
                descrizione.SetBinding(Label.TextColorProperty, nameof(Ordinamento.ColorePeriodo));
                descrizione.SetBinding(Label.TextProperty, nameof(Ordinamento.Descrizione));
                grid.Children.Add(descrizione);

                var separatoreDestro = new BoxView
                {
                    WidthRequest = 0.6,
                    Margin = new Thickness(0, 2, 0, 2),
                    Color = Color.White
                };
                Grid.SetRowSpan(separatoreDestro, 2);
                Grid.SetColumn(separatoreDestro, 2);
                separatoreDestro.SetBinding(VisualElement.OpacityProperty, nameof(Ordinamento.Opacity));
                grid.Children.Add(separatoreDestro);

                return grid;
            });
        }

        /// <summary>
        /// Page resources are searched first, so a key on the page shadows the same key in the
        /// application. If neither has it, the result is null.
        /// </summary>
        private object TrovaRisorsa(string chiave)
        {
            object valore;
            if (Resources != null && Resources.TryGetValue(chiave, out valore))
                return valore;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(chiave, out valore))
                return valore;
            return null;
        }
    }
}
