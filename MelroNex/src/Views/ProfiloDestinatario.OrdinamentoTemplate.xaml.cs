/*
 * Builds the row template for ordering options: each item shows as a small round dot followed by
 * its description, with colour, text and opacity all bound to the item's own properties.
 */
using MelroNex.Models;
using MelroNex.Services;
using Microsoft.AppCenter.Crashes;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfiloDestinatario : ContentPage
    {
        private static DataTemplate CreaTemplateOrdinamento()
        {
            // The factory lambda runs each time the template is instantiated, so each row gets its
            // own views, and the bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                var sfera = new BoxView
                {
                    WidthRequest = 12,
                    HeightRequest = 12,
                    CornerRadius = 6,
                    VerticalOptions = LayoutOptions.Center
                };
                sfera.SetBinding(BoxView.ColorProperty, nameof(Ordinamento.ColoreSfera));
                sfera.SetBinding(VisualElement.OpacityProperty, nameof(Ordinamento.Opacity));

                var descrizione = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                descrizione.SetBinding(Label.TextColorProperty, nameof(Ordinamento.ColorePeriodo));
                descrizione.SetBinding(Label.TextProperty, nameof(Ordinamento.Descrizione));
                // The dot and the label bind the same Opacity property, so they fade together.
                descrizione.SetBinding(VisualElement.OpacityProperty, nameof(Ordinamento.Opacity));

                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { sfera, descrizione }
                };
            });
        }
    }
}
