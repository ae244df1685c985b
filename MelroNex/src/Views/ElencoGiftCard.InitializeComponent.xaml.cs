/*
 * Builds the gift card list page in code: a header with back button and title, a search bar that
 * runs a filter command on each text change, lock icons, a pull-to-refresh list, an empty-list
 * label and a waiting animation. Every visual binds to the view model by property name. While
 * IsWaiting is true, the root grid is disabled.
 */
using MelroNex.Behaviors;
using MelroNex.Converters;
using MelroNex.CustomControls;
using MelroNex.Helpers;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Lottie.Forms;
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class ElencoGiftCard : ContentPage
    {
        /// <summary>
        /// Children added without Grid.SetRow or SetColumn stay in row 0, column 0.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Risorsa<Color>("Nero");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(ViewModelLocator.AutowireViewModelProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var sfumatura = new BoxView();
            sfumatura.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");

            var pulsanteIndietro = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            pulsanteIndietro.Behaviors.Add(CreaTapBehavior("BackCommand"));
            pulsanteIndietro.Children.Add(new SvgCachedImage
            {
                Style = Risorsa<Style>("Back"),
                Source = Sorgente("resource://MelroNex.Resources.back.svg")
            });

            var titolo = new Label { Style = Risorsa<Style>("Titolo") };
            Grid.SetColumn(titolo, 1);
            titolo.SetBinding(Label.TextProperty, Traduci("CarteRegalo"));

            var intestazione = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }
            };
            intestazione.Children.Add(pulsanteIndietro);
            intestazione.Children.Add(titolo);

            var ricerca = new SearchBarWithoutBorders
            {
                Style = Risorsa<Style>("BarraDiRicerca"),
                Margin = new Thickness(0, 0, 10, 0),
                BackgroundColor = PerPiattaforma(Color.Transparent, Color.FromHex("#b4b7b7")),
                AutomationId = "SearchBar",
                PlaceholderColor = PerPiattaforma(Color.FromHex("#9A9C9C"), Color.FromHex("#9A9C9C")),
                TextColor = PerPiattaforma(Color.FromHex("#9A9C9C"), Color.FromHex("#232b2b"))
            };
            ricerca.SetBinding(SearchBar.PlaceholderProperty, Traduci("Cerca"));
            ricerca.SetBinding(SearchBar.TextProperty, "TestoRicerca");
            var filtro = new EventToCommandBehavior { EventName = "TextChanged" };
            filtro.SetBinding(EventToCommandBehavior.CommandProperty, "FiltroCommand");
            ricerca.Behaviors.Add(filtro);

            var lucchetto = new SvgCachedImage { Style = Risorsa<Style>("lock"), WidthRequest = 30, HeightRequest = 30 };
            lucchetto.SetBinding(VisualElement.IsVisibleProperty, "LockIsVisible");
            IconTintColorEffect.SetTintColor(lucchetto, Risorsa<Color>("ColoreIconeConferma"));
            lucchetto.Behaviors.Add(CreaTapBehavior("LockCommand"));
            var riquadroLucchetto = new PancakeView { Content = lucchetto };
            Grid.SetColumn(riquadroLucchetto, 1);
            riquadroLucchetto.SetBinding(VisualElement.IsVisibleProperty, "IsPersonalizzata", converter: new NotBooleanConverter());

            var lucchettoTinto = new SvgCachedImage { Style = Risorsa<Style>("lock"), WidthRequest = 30, HeightRequest = 30 };
            lucchettoTinto.SetBinding(VisualElement.IsVisibleProperty, "LockIsVisible");
            lucchettoTinto.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#C19556" });
            lucchettoTinto.Behaviors.Add(CreaTapBehavior("LockCommand"));
            var riquadroPersonalizzata = new PancakeView { Content = lucchettoTinto };
            Grid.SetColumn(riquadroPersonalizzata, 1);
            riquadroPersonalizzata.SetBinding(VisualElement.IsVisibleProperty, "IsPersonalizzata");

            var iconaLucchetto = new SvgCachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = Sorgente("resource://MelroNex.Resources.lock.svg")
            };
            Grid.SetColumn(iconaLucchetto, 1);
            iconaLucchetto.SetBinding(VisualElement.IsVisibleProperty, "LockIsVisible", converter: new NotBooleanConverter());
            iconaLucchetto.Behaviors.Add(CreaTapBehavior("LockCommand"));

            var barraRicerca = new Grid
            {
                Margin = new Thickness(20, 0, 20, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(barraRicerca, 1);
            barraRicerca.Children.Add(ricerca);
            barraRicerca.Children.Add(riquadroLucchetto);
            barraRicerca.Children.Add(riquadroPersonalizzata);
            barraRicerca.Children.Add(iconaLucchetto);

            var elenco = new CollectionView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical),
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            elenco.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");

            var aggiornamento = new RefreshView
            {
                Margin = new Thickness(20, 20, 0, 0),
                RefreshColor = Risorsa<Color>("PrimaryColor"),
                Content = new Grid { Children = { elenco } }
            };
            Grid.SetRow(aggiornamento, 2);
            aggiornamento.SetBinding(VisualElement.IsVisibleProperty, "ListaIsEmpty", converter: new NotBooleanConverter());
            aggiornamento.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            aggiornamento.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var listaVuota = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = Risorsa<OnPlatform<string>>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            Grid.SetRow(listaVuota, 2);
            listaVuota.SetBinding(VisualElement.IsVisibleProperty, "ListaIsEmpty");
            listaVuota.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            listaVuota.SetBinding(Label.TextProperty, "TestoListaVuota");

            var attesa = new AnimationView { Style = Risorsa<Style>("Waiting") };
            Grid.SetRowSpan(attesa, 3);
            attesa.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            attesa.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");

            var contenuto = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 100 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            contenuto.GestureRecognizers.Add(new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Right,
                Command = new NavigateToExtension { Name = "MainPage", SourcePage = this }
            });
            contenuto.Children.Add(intestazione);
            contenuto.Children.Add(barraRicerca);
            contenuto.Children.Add(aggiornamento);
            contenuto.Children.Add(listaVuota);
            contenuto.Children.Add(attesa);

            var radice = new Grid();
            radice.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting", converter: new NotBooleanConverter());
            radice.Children.Add(sfumatura);
            radice.Children.Add(contenuto);

            Content = radice;
        }

        private static ViewTappedButtonBehavior CreaTapBehavior(string comando)
        {
            var behavior = new ViewTappedButtonBehavior();
            behavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            behavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, comando);
            return behavior;
        }

        /// <summary>
        /// Casts the application resource directly, so a missing key or wrong type fails while the
        /// page is being built.
        /// </summary>
        private static T Risorsa<T>(string chiave)
        {
            return (T)Application.Current.Resources[chiave];
        }

        private static BindingBase Traduci(string testo)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = testo }).ProvideValue(null);
        }

        private static ImageSource Sorgente(string percorso)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(percorso);
        }

        /// <summary>
        /// Platforms other than iOS and Android get default(Color).
        /// </summary>
        private static Color PerPiattaforma(Color iOS, Color android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return default(Color);
            }
        }
    }
}
