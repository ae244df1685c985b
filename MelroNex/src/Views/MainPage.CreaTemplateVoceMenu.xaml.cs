/*
 * Builds the cell template for a menu list, where each row shows an icon, a description and a thin
 * coloured line, all bound to a MenuDrawer item's properties. Both images use the same Icona
 * source, and the IsPersonalizzata flag picks which one is visible.
 */
using Acr.UserDialogs;
using MelroNex.Helpers;
using MelroNex.Models;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class MainPage : ContentPage
    {
        DataTemplate CreaTemplateVoceMenu()
        {
            // The factory runs for each created cell, so every cell gets its own views.
            return new DataTemplate(() =>
            {
                var iconaPersonalizzata = new Image();
                iconaPersonalizzata.SetBinding(IsVisibleProperty, nameof(MenuDrawer.IsPersonalizzata));
                iconaPersonalizzata.SetBinding(Image.SourceProperty, nameof(MenuDrawer.Icona));

                var iconaStandard = new Image();
                // This trigger hides the standard image while the flag is true, so exactly one
                // icon shows.
                var nascondiStandard = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding(nameof(MenuDrawer.IsPersonalizzata)),
                    Value = true
                };
                nascondiStandard.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
                iconaStandard.Triggers.Add(nascondiStandard);
                iconaStandard.SetBinding(Image.SourceProperty, nameof(MenuDrawer.Icona));

                var descrizione = new Label { VerticalOptions = LayoutOptions.Center };
                descrizione.SetBinding(Label.TextProperty, nameof(MenuDrawer.Descrizione));

                // The height of 1 makes this a separator line.
                var lineaColorata = new BoxView { HeightRequest = 1 };
                lineaColorata.SetBinding(BackgroundColorProperty, nameof(MenuDrawer.LineaColorata));

                var riga = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { iconaPersonalizzata, iconaStandard, descrizione }
                };

                // The outer vertical stack places the separator below the row.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Children = { riga, lineaColorata }
                    }
                };
            });
        }
    }
}
