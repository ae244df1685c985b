/*
 * Builds in code the row template for a list of barbers from a customer search, and binds each
 * element to a property of the row's item by name. Each row is a padded Frame, coloured from the
 * item, that holds a vertical stack of a logo, text labels, a spinner and four conditional panels.
 * A helper builds those panels hidden and shows each one only while two bound booleans are both
 * true.
 */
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

namespace MelroNex.Views
{
    public partial class SceltaBarbiere : ContentPage
    {
        /// <summary>
        /// The lambda runs once for each cell created, so every row gets its own views, and its
        /// bindings resolve against that cell's item.
        /// </summary>
        private static DataTemplate CreaTemplateBarbiere()
        {
            return new DataTemplate(() =>
            {
                var contenitore = new Frame { HasShadow = false, Padding = 10 };
                // The frame's background comes from the item's Colore value.
                contenitore.SetBinding(VisualElement.BackgroundColorProperty, nameof(BarbiereInRicercaDaCliente.Colore));

                var logo = new Image { Aspect = Aspect.AspectFit };
                logo.SetBinding(VisualElement.IsVisibleProperty, nameof(BarbiereInRicercaDaCliente.IsVisibleLogo));
                logo.SetBinding(Image.SourceProperty, nameof(BarbiereInRicercaDaCliente.Logo));

                var descrizione = new Label();
                descrizione.SetBinding(Label.TextProperty, nameof(BarbiereInRicercaDaCliente.Descrizione));

                var indirizzo = new Label();
                indirizzo.SetBinding(Label.TextProperty, nameof(BarbiereInRicercaDaCliente.Indirizzo));

                var distanza = new Label();
                distanza.SetBinding(Label.TextProperty, nameof(BarbiereInRicercaDaCliente.Distanza));

                var distanzaDettaglio = new Label();
                distanzaDettaglio.SetBinding(Label.TextProperty, nameof(BarbiereInRicercaDaCliente.Distanza));

                // IsRunning stays true, so the spinner's visibility, bound to InAttesa, alone
                // decides whether it shows.
                var attesa = new ActivityIndicator { IsRunning = true };
                attesa.SetBinding(VisualElement.IsVisibleProperty, nameof(BarbiereInRicercaDaCliente.InAttesa));

                // Each of these panels pairs the item's AppPersonalizzata flag with one other
                // flag.
                var registrato = CreaVistaCondizionata(nameof(BarbiereInRicercaDaCliente.Registrato));
                var registratoDettaglio = CreaVistaCondizionata(nameof(BarbiereInRicercaDaCliente.Registrato));
                var listino = CreaVistaCondizionata(nameof(BarbiereInRicercaDaCliente.Listino));
                var listinoDettaglio = CreaVistaCondizionata(nameof(BarbiereInRicercaDaCliente.Listino));

                contenitore.Content = new StackLayout
                {
                    Children =
                    {
                        logo,
                        descrizione,
                        indirizzo,
                        distanza,
                        distanzaDettaglio,
                        attesa,
                        registrato,
                        registratoDettaglio,
                        listino,
                        listinoDettaglio
                    }
                };

                // The template returns a cell rather than a bare view, which is the form that
                // cell-based lists such as ListView take.
                return new ViewCell { View = contenitore };
            });
        }

        private static View CreaVistaCondizionata(string proprieta)
        {
            // The panel starts hidden, and IsVisible goes back to false whenever the trigger's
            // conditions stop holding.
            var vista = new StackLayout { IsVisible = false };

            var trigger = new MultiTrigger(typeof(StackLayout));
            trigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(nameof(BarbiereInRicercaDaCliente.AppPersonalizzata)),
                Value = true
            });
            // MultiTrigger applies only while every condition matches: AppPersonalizzata true with
            // Listino false keeps the panel hidden, and both true shows it.
            trigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(proprieta),
                Value = true
            });
            trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });

            vista.Triggers.Add(trigger);
            return vista;
        }
    }
}
