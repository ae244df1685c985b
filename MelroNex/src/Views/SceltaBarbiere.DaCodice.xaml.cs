/*
 * Builds the barber-selection page's control tree in code and binds each control by property name
 * to a SceltaBarbiereViewModel member, so the bindings resolve only when BindingContext is that
 * view model. Several controls come in pairs bound to one flag, one of them through the inverting
 * converter, so only one of each pair shows at a time. A five-row grid stacks the header buttons,
 * two search bars, the filter bar and the lists. A dimming box and a detail frame are layered over
 * that grid and appear when IsVisibleDetail is true.
 */
using MelroNex.ViewModels;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class SceltaBarbiere : ContentPage
    {
        /// <summary>
        /// Assigns a new Content on each call, replacing whatever tree the page held before.
        /// </summary>
        private void InitializeComponentDaCodice()
        {
            // One converter instance is reused by every binding that shows or enables a control
            // when its flag is false.
            var invertiBool = new InvertedBoolConverter();

            var logOutButton = new Button();
            // IsWaiting also drives the refresh spinner, so logout is disabled while a refresh is
            // in progress.
            logOutButton.SetBinding(VisualElement.IsEnabledProperty, nameof(SceltaBarbiereViewModel.IsWaiting), converter: invertiBool);
            logOutButton.SetBinding(Button.CommandProperty, nameof(SceltaBarbiereViewModel.LogOutCommand));

            var profiloButton = new Button();
            profiloButton.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.IsVisibleProfilo));
            profiloButton.SetBinding(Button.CommandProperty, nameof(SceltaBarbiereViewModel.ProfiloCommand));

            var scanButton = new Button();
            // The scan button is hidden while the detail panel is open.
            scanButton.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.IsVisibleDetail), converter: invertiBool);
            scanButton.SetBinding(Button.CommandProperty, nameof(SceltaBarbiereViewModel.ScanCommand));

            var barraIntestazione = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { logOutButton, profiloButton, scanButton }
            };

            var ricercaIOS = new SearchBar();
            // Shown when IsVisibleSearchBarForiOS is true; the bar below uses the inverse, so
            // exactly one search bar is visible.
            ricercaIOS.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.IsVisibleSearchBarForiOS));
            // Both search bars bind the same TestoRicerca and FiltroCommand, so the shown bar
            // reads and writes the same search text and runs the same filter.
            ricercaIOS.SetBinding(SearchBar.TextProperty, nameof(SceltaBarbiereViewModel.TestoRicerca));
            ricercaIOS.SetBinding(SearchBar.SearchCommandProperty, nameof(SceltaBarbiereViewModel.FiltroCommand));

            var ricerca = new SearchBar();
            ricerca.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.IsVisibleSearchBarForiOS), converter: invertiBool);
            ricerca.SetBinding(SearchBar.TextProperty, nameof(SceltaBarbiereViewModel.TestoRicerca));
            ricerca.SetBinding(SearchBar.SearchCommandProperty, nameof(SceltaBarbiereViewModel.FiltroCommand));

            var attiviButton = new Button();
            attiviButton.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.AttiviIsVisible));
            attiviButton.SetBinding(Button.CommandProperty, nameof(SceltaBarbiereViewModel.AttiviCommand));

            var tuttiButton = new Button();
            // Both buttons run AttiviCommand; AttiviIsVisible decides only which of the two is
            // shown.
            tuttiButton.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.AttiviIsVisible), converter: invertiBool);
            tuttiButton.SetBinding(Button.CommandProperty, nameof(SceltaBarbiereViewModel.AttiviCommand));

            var ordinamentoPicker = new Picker();
            ordinamentoPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.ConoscoPosizioneCliente));
            ordinamentoPicker.SetBinding(Picker.ItemsSourceProperty, nameof(SceltaBarbiereViewModel.ListaOrdinamentoDisponibile));
            // The picker's selection is routed by hand to SelectOrdinamentoCommand; if nothing is
            // selected or the item is not an OrdinamentoBarbieri, the command receives null, and
            // the call is skipped when BindingContext is not the view model.
            ordinamentoPicker.SelectedIndexChanged += (s, e) => (BindingContext as SceltaBarbiereViewModel)?.SelectOrdinamentoCommand.Execute(ordinamentoPicker.SelectedItem as OrdinamentoBarbieri);

            var barraFiltri = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { attiviButton, tuttiButton, ordinamentoPicker }
            };

            var listaFake = new CollectionView();
            // Placeholder items are shown while IsBusy is true, and the real list below takes over
            // when it turns false.
            listaFake.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.IsBusy));
            listaFake.SetBinding(ItemsView.ItemsSourceProperty, nameof(SceltaBarbiereViewModel.ListaDaVisualizzareFake));

            var listaBarbieri = new CollectionView();
            listaBarbieri.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.IsBusy), converter: invertiBool);
            listaBarbieri.SetBinding(ItemsView.ItemsSourceProperty, nameof(SceltaBarbiereViewModel.ListaDaVisualizzare));

            var refresh = new RefreshView { Content = listaBarbieri };
            refresh.SetBinding(RefreshView.IsRefreshingProperty, nameof(SceltaBarbiereViewModel.IsWaiting));
            refresh.SetBinding(RefreshView.CommandProperty, nameof(SceltaBarbiereViewModel.RefreshCommand));

            // Neither list is given a row or column, so both occupy the same cell and the IsBusy
            // bindings choose which one is seen.
            var contenutoListe = new Grid { Children = { listaFake, refresh } };

            // The half-transparent black box fills the outer grid and dims the page body behind
            // the detail panel.
            var sfondoDetail = new BoxView { Opacity = 0.5, Color = Color.Black };
            sfondoDetail.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.IsVisibleDetail));

            var chiudiDetail = new Button { HorizontalOptions = LayoutOptions.End };
            chiudiDetail.SetBinding(Button.CommandProperty, nameof(SceltaBarbiereViewModel.DetailChiudiCommand));

            var immagineDetail = new Image();
            immagineDetail.SetBinding(Image.SourceProperty, nameof(SceltaBarbiereViewModel.DetailImmagine));

            var nomeDetail = new Label { HorizontalTextAlignment = TextAlignment.Center };
            nomeDetail.SetBinding(Label.TextProperty, nameof(SceltaBarbiereViewModel.DetailNome));

            var registrazioneDetail = new StackLayout();
            registrazioneDetail.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.IsVisibleDetailRegister));

            var pannelloDetail = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children = { chiudiDetail, immagineDetail, nomeDetail, registrazioneDetail }
                }
            };
            pannelloDetail.SetBinding(VisualElement.IsVisibleProperty, nameof(SceltaBarbiereViewModel.IsVisibleDetail));
            // The panel's width comes from the view model, not from the layout.
            pannelloDetail.SetBinding(VisualElement.WidthRequestProperty, nameof(SceltaBarbiereViewModel.DetailLarghezza));

            // The four Auto rows size to their content, and the Star row gives all remaining
            // height to the lists.
            var corpo = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            // Each Add call takes the column first, then the row.
            corpo.Children.Add(barraIntestazione, 0, 0);
            corpo.Children.Add(ricercaIOS, 0, 1);
            corpo.Children.Add(ricerca, 0, 2);
            corpo.Children.Add(barraFiltri, 0, 3);
            corpo.Children.Add(contenutoListe, 0, 4);

            // Children added later are drawn on top, so the overlay covers the body and the detail
            // panel sits above the overlay.
            Content = new Grid
            {
                Children = { corpo, sfondoDetail, pannelloDetail }
            };
        }
    }
}
