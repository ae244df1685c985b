using MelroNex;
using MelroNex.Models;
using MelroNex.Services;
using MelroNex.ViewModels;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelroNex.Helpers;
using MelroNex.Converters;

namespace MelroNex.Views
{
    public partial class SceltaBarbiere : ContentPage
    {
        private static DataTemplate CreaTemplateBarbiere()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // views and no element is shared across rows.
            return new DataTemplate(() =>
            {
                var contenitore = new Frame { HasShadow = false, Padding = 10 };
                // Bindings resolve against each row's BindingContext, which is expected to be a
                // BarbiereInRicercaDaCliente; a missing property only leaves the default value.
                contenitore.SetBinding(VisualElement.BackgroundColorProperty, nameof(BarbiereInRicercaDaCliente.Colore), converter: new StringToColorConverter());

                // The row itself (logo, name, address, distance, icons) is BarbiereItemTemplate's.
                contenitore.Content = (View)new BarbiereItemTemplate().LoadDataTemplate();

                // A CollectionView takes the View itself; a ViewCell is for a ListView.
                return contenitore;
            });
        }
    }
}
