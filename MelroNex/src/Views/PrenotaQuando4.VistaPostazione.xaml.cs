/*
 * Builds a vertical layout for one DataPostazioneUnica, with two labels, a scrollable list of
 * available items and two sections whose visibility is driven by flags. Every binding names a
 * property of that object and resolves through the BindingContext set on the returned layout.
 */
using MelroNex.Models;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class PrenotaQuando4 : ContentPage
    {
        View CreaVistaPostazione(DataPostazioneUnica postazione)
        {
            var nomePostazione = new Label();
            nomePostazione.SetBinding(Label.TextProperty, nameof(DataPostazioneUnica.NomePostazione));

            var dataDescrizione = new Label();
            dataDescrizione.SetBinding(Label.TextProperty, nameof(DataPostazioneUnica.DataDescrizione));

            var listaDisponibili = new StackLayout();
            // Each element of the bound collection gets its own Label, and the "." path shows the
            // element itself as text.
            BindableLayout.SetItemTemplate(listaDisponibili, new DataTemplate(() =>
            {
                var fascia = new Label();
                fascia.SetBinding(Label.TextProperty, ".");
                return fascia;
            }));
            listaDisponibili.SetBinding(BindableLayout.ItemsSourceProperty, nameof(DataPostazioneUnica.DataListaDisponibili));

            var scrollDisponibili = new ScrollView { Content = listaDisponibili };
            // Visibility is bound on the ScrollView rather than the inner list, so the whole
            // scroll area hides when the flag is false.
            scrollDisponibili.SetBinding(VisualElement.IsVisibleProperty, nameof(DataPostazioneUnica.IsVisibleDataScrollView));

            var seSiLibera = new ContentView();
            seSiLibera.SetBinding(VisualElement.IsVisibleProperty, nameof(DataPostazioneUnica.IsVisibleSeSiLibera));
            // Binding the context to "." keeps it equal to the inherited postazione object for any
            // content placed inside.
            seSiLibera.SetBinding(BindingContextProperty, ".");

            var noDisponibilita = new Label();
            noDisponibilita.SetBinding(VisualElement.IsVisibleProperty, nameof(DataPostazioneUnica.IsVisibleNoDisponibilita));

            // Children inherit this BindingContext, which is why the bindings above are created
            // before postazione is assigned.
            return new StackLayout
            {
                BindingContext = postazione,
                Children =
                {
                    nomePostazione,
                    dataDescrizione,
                    scrollDisponibili,
                    seSiLibera,
                    noDisponibilita
                }
            };
        }
    }
}
