/*
 * Loads the article price list and its categories into the page's collection views, and builds the
 * template that displays each article. PrepareData fills ObservableArticoliList through
 * LoadListinoArticoli, binds the header rows and categories, and then, when header rows exist,
 * marks the first as active. It then shows only the articles whose Tipo matches that row's
 * CategoriaFile. CreateArticoloTemplate builds item views whose bindings switch between a plain
 * price and a struck-through full price shown beside an offer price, depending on InOfferta.
 */
using MelroNex.Controls.CSHTML;
using MelroNex.Models;
using Essential.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoArticoli : ContentPage
    {
        private async Task PrepareData()
        {
            try
            {
                ObservableArticoliList.Clear();

                // The view is detached while LoadListinoArticoli refills the shared collection,
                // and it is reattached only after loading has finished.
                CollectionViewItems.ItemsSource = null;

                await LoadListinoArticoli();

                CollectionViewItems.ItemsSource = ObservableArticoliList;

                HeaderListinoRows.ItemsSource = ListinoDettagliRowsList;

                // The account's user token authorizes the category request.
                var token = GetAccount().UserToken;

                var Categorie = await _exploreService.GetCategoriaAsync(token);

                // Each returned category value is wrapped in a CategoriaModel and appended to
                // ListCategorie.
                Categorie.ForEach(x => ListCategorie.Add(new CategoriaModel { Categoria = x }));

                CollectionViewCategorie.ItemsSource = ListCategorie;

                // With no header rows, the user's list stays the full, unfiltered collection.
                UserListinoArticoli = ObservableArticoliList;

                if (ListinoDettagliRowsList.Any())
                {
                    ListinoDettagliRowsList.FirstOrDefault().IsFilteredActive = true;

                    // If the first row's CategoriaFile is "X", only articles with Tipo "X" are
                    // copied into a new collection, and ObservableArticoliList itself stays
                    // complete.
                    UserListinoArticoli = new ObservableCollection<Articolo>
                    (ObservableArticoliList.Where(p => (p.Tipo == ListinoDettagliRowsList.FirstOrDefault().CategoriaFile)).ToList());

                    CollectionViewItems.ItemsSource = UserListinoArticoli;
                }

                


                IsBusy = false;

                
            }
            catch (Exception ex)
            {

                // Any exception is swallowed here, so only the busy state is reset, and the
                // bindings made before the failure stay in place.
                IsBusy = false;
            }

        }

        private DataTemplate CreateArticoloTemplate()
        {
            // Each call of the factory builds a fresh StackLayout whose bindings resolve against
            // the Articolo in the item's binding context.
            return new DataTemplate(() =>
            {
                var loader = new ActivityIndicator { IsRunning = true };
                loader.SetBinding(VisualElement.IsVisibleProperty, nameof(Articolo.IsVisibleActivityIndicator));

                var immagine = new Image();
                immagine.SetBinding(Image.SourceProperty, nameof(Articolo.Immagine));

                var descrizione = new Label();
                descrizione.SetBinding(Label.TextProperty, nameof(Articolo.Descrizione));

                var offerta = new StackLayout();
                offerta.SetBinding(VisualElement.IsVisibleProperty, nameof(Articolo.InOfferta));

                // When an article is on offer, its full price is shown struck through above the
                // offer price.
                var prezzoPieno = new Label { TextDecorations = TextDecorations.Strikethrough };
                prezzoPieno.SetBinding(VisualElement.IsVisibleProperty, nameof(Articolo.InOfferta));
                prezzoPieno.SetBinding(Label.TextProperty, nameof(Articolo.PrezzoVendita));

                var prezzoOfferta = new Label();
                prezzoOfferta.SetBinding(VisualElement.IsVisibleProperty, nameof(Articolo.InOfferta));
                prezzoOfferta.SetBinding(Label.TextProperty, nameof(Articolo.PrezzoVenditaInOfferta));

                offerta.Children.Add(prezzoPieno);
                offerta.Children.Add(prezzoOfferta);

                var prezzo = new Label();
                // The plain price hides itself when InOfferta is true, so only one price
                // presentation is visible: this label or the offer pair.
                prezzo.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(Articolo.InOfferta)),
                    Value = true,
                    Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                });
                prezzo.SetBinding(Label.TextProperty, nameof(Articolo.PrezzoVendita));

                var layout = new StackLayout();
                layout.Children.Add(loader);
                layout.Children.Add(immagine);
                layout.Children.Add(descrizione);
                layout.Children.Add(offerta);
                layout.Children.Add(prezzo);

                return layout;
            });
        }


    }
}
