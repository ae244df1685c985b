/*
 * Builds in code the page for editing a goods recipient's name, address, town, postal code and
 * province, with a view model attached through ViewModelLocator. InitializeComponent stacks a
 * background box and a three-row main grid inside a root grid. The main grid holds the header from
 * CreaIntestazione, the scrolling body from CreaContenuto and a waiting animation. The body holds
 * a notice, the form from CreaModulo, a horizontal list of payment items and a save button. Small
 * helpers make labels, bordered entries, tap behaviors and translated bindings, and StaticResource
 * resolves style and colour keys.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelroNex.CustomControls;
using MelroNex.Behaviors;
using MelroNex.Converters;
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.ViewModels;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Prism.Mvvm;
using Syncfusion.XForms.Border;

namespace MelroNex.Views
{
    [XamlFilePath("Views\\Profilo\\ProfiloDestinatario.xaml")]
    public partial class ProfiloDestinatario : ContentPage
    {
        /// <summary>
        /// The page's own dictionary is created first so that StaticResource searches it before the
        /// application's. Keys such as "Nero" are not added here, so they come from the
        /// application. The root grid is disabled through NotBooleanConverter whenever IsWaiting is
        /// true, so no input reaches the form while work runs.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("DateTimeOffsetToDateString", new DateTimeOffsetToDateStringConverter());
            BackgroundColor = (Color)StaticResource("Nero");
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var radice = new Grid();
            radice.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWaiting", converter: new NotBooleanConverter()));

            var sfondo = new BoxView();
            sfondo.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            radice.Children.Add(sfondo);

            var principale = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("100, *, Auto")
            };
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.SetBinding(SwipeGestureRecognizer.CommandProperty, "BackCommand");
            principale.GestureRecognizers.Add(swipe);

            principale.Children.Add(CreaIntestazione());
            principale.Children.Add(CreaContenuto());

            var attesa = new AnimationView();
            Grid.SetRowSpan(attesa, 3);
            attesa.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            attesa.Style = (Style)StaticResource("Waiting");
            attesa.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            principale.Children.Add(attesa);

            radice.Children.Add(principale);
            Content = radice;
        }

        /// <summary>
        /// The header uses three columns of 50, star and 50. The back icon goes in column 0, the
        /// title in column 1 and the info icon in column 2.
        /// </summary>
        private Grid CreaIntestazione()
        {
            var intestazione = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50, *, 50")
            };

            // With no column set, this sits in column 0. EndAndExpand pushes it toward the right
            // edge of that 50-wide column.
            var indietro = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            indietro.Behaviors.Add(CreaTap("BackCommand"));
            var iconaIndietro = new SvgCachedImage
            {
                Style = (Style)StaticResource("Back"),
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.back.svg")
            };
            indietro.Children.Add(iconaIndietro);
            intestazione.Children.Add(indietro);

            var titolo = new Label { Style = (Style)StaticResource("Titolo") };
            Grid.SetColumn(titolo, 1);
            titolo.SetBinding(Label.TextProperty, Translate("DestinatarioMerce"));
            intestazione.Children.Add(titolo);

            var info = new SvgCachedImage
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.info2.svg")
            };
            Grid.SetColumn(info, 2);
            // The info icon shows only when IsVisibleConferma is false, the opposite of the notice
            // built in CreaContenuto.
            info.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleConferma", converter: new NotBooleanConverter()));
            info.Behaviors.Add(CreaTap("AboutCommand"));
            intestazione.Children.Add(info);

            return intestazione;
        }

        /// <summary>
        /// The body goes in row 1, the star row, so it takes whatever height the 100-high header
        /// leaves.
        /// </summary>
        private ScrollView CreaContenuto()
        {
            var scroll = new ScrollView
            {
                Margin = new Thickness(20, 0, 20, 0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(scroll, 1);

            var pila = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            var avviso = new Label
            {
                Style = (Style)StaticResource("StandarLabel"),
                Margin = new Thickness(5, 10, 5, 5),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = (Color)StaticResource("Giallo")
            };
            // The notice shows only while IsVisibleConferma is true.
            avviso.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleConferma");
            avviso.SetBinding(Label.TextProperty, Translate("CampiVuoitiSeDestinatarioCorrispondeAOrdinante"));
            pila.Children.Add(avviso);

            pila.Children.Add(CreaModulo());

            var listaPagamenti = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            listaPagamenti.SetBinding(BindableLayout.ItemsSourceProperty, "ListaPagamentoMerce");
            // Each item of ListaPagamentoMerce is drawn by the template from
            // CreaTemplatePagamento. The row sits in a 50-high horizontal scroll view, so items
            // wider than the screen can be scrolled.
            BindableLayout.SetItemTemplate(listaPagamenti, new DataTemplate(CreaTemplatePagamento));

            var scrollPagamenti = new ScrollView
            {
                HeightRequest = 50,
                Margin = new Thickness(10, 15, 10, 15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = ScrollOrientation.Horizontal,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Content = listaPagamenti
            };
            pila.Children.Add(scrollPagamenti);

            var salva = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontFamily = (OnPlatform<string>)StaticResource("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)StaticResource("Nero")
            };
            salva.SetBinding(Label.TextProperty, Translate("Salva"));
            // The tap is attached to the label inside the border, so the scale animation and
            // SaveCommand react to touches on the label's area.
            salva.Behaviors.Add(CreaTap("SaveCommand"));

            var bottoneSalva = new SfBorder
            {
                Style = (Style)StaticResource("FrameBottoneConferma"),
                HeightRequest = 70,
                Margin = new Thickness(0, 20, 0, 30),
                Content = salva
            };
            pila.Children.Add(bottoneSalva);

            scroll.Content = pila;
            return scroll;
        }

        /// <summary>
        /// Labels fill column 0 and bordered entries fill column 1 over four rows. Input is capped
        /// at 50, 25, 20, 5 and 2 characters for name, address, town, postal code and province.
        /// </summary>
        private Grid CreaModulo()
        {
            var modulo = new Grid
            {
                Margin = new Thickness(5, 10, 5, 5),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto, Auto, Auto")
            };

            modulo.Children.Add(CreaEtichetta("Destinatario", 0));
            modulo.Children.Add(CreaBordo(CreaEntry("Destinatario", 50), 0, 1));

            modulo.Children.Add(CreaEtichetta("Indirizzo", 1));
            modulo.Children.Add(CreaBordo(CreaEntry("DestinatarioIndirizzo", 25), 1, 1));

            modulo.Children.Add(CreaEtichetta("Comune", 2));
            var comune = CreaEntry("DestinatarioComune", 20);
            // Only the town entry gets NoNumbers.
            comune.Behaviors.Add(new NoNumbers());
            modulo.Children.Add(CreaBordo(comune, 2, 1));

            modulo.Children.Add(CreaEtichetta("CAPEProvincia", 3));
            // Row 3 splits column 1 into two equal halves. The postal code takes half 0 and the
            // province half 1.
            var capProvincia = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, *")
            };
            Grid.SetRow(capProvincia, 3);
            Grid.SetColumn(capProvincia, 1);

            var cap = CreaEntry("DestinatarioCAP", 5);
            cap.Keyboard = Keyboard.Numeric;
            // A numeric keyboard alone does not limit what can be entered, so
            // PlainNumericEntryBehavior is added as well.
            cap.Behaviors.Add(new PlainNumericEntryBehavior());
            capProvincia.Children.Add(CreaBordo(cap, 0, 0));

            capProvincia.Children.Add(CreaBordo(CreaEntry("DestinatarioProvincia", 2), 0, 1));

            modulo.Children.Add(capProvincia);
            return modulo;
        }

        /// <summary>
        /// The label goes in row riga and, with no column set, column 0. Its translated text gets a
        /// trailing colon, so the key "Comune" shows its translation followed by ":".
        /// </summary>
        private Label CreaEtichetta(string testo, int riga)
        {
            var etichetta = new Label
            {
                Style = (Style)StaticResource("StandarLabel"),
                Margin = new Thickness(0, 15, 0, 0)
            };
            Grid.SetRow(etichetta, riga);
            etichetta.SetBinding(Label.TextProperty, Translate(testo, "{0}:"));
            return etichetta;
        }

        private EntryWithoutBorders CreaEntry(string percorso, int lunghezzaMassima)
        {
            var entry = new EntryWithoutBorders
            {
                Style = (Style)StaticResource("StileEntry"),
                MaxLength = lunghezzaMassima
            };
            // The Text binding path is percorso itself, resolved against the inherited binding
            // context, which is the view model.
            entry.SetBinding(Entry.TextProperty, percorso);
            return entry;
        }

        /// <summary>
        /// The border's row and column apply to whichever grid it is added to: modulo for most
        /// fields, capProvincia for postal code and province.
        /// </summary>
        private SfBorder CreaBordo(View contenuto, int riga, int colonna)
        {
            var bordo = new SfBorder
            {
                Style = (Style)StaticResource("StileBorderEntry"),
                Margin = new Thickness(0, 15, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BorderWidth = 0.5,
                Content = contenuto
            };
            Grid.SetRow(bordo, riga);
            Grid.SetColumn(bordo, colonna);
            return bordo;
        }

        private static ViewTappedButtonBehavior CreaTap(string comando)
        {
            var tap = new ViewTappedButtonBehavior();
            tap.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            // The command path is bound, not set, so it resolves on the view model through the
            // inherited binding context.
            tap.SetBinding(ViewTappedButtonBehavior.CommandProperty, comando);
            return tap;
        }

        /// <summary>
        /// Translate builds a TranslateExtension for the key and calls ProvideValue directly with
        /// no service provider. StringFormat is set only when a format is given.
        /// </summary>
        private static BindingBase Translate(string testo, string formato = null)
        {
            var traduzione = new TranslateExtension { Text = testo };
            if (formato != null)
                traduzione.StringFormat = formato;
            return ((IMarkupExtension<BindingBase>)traduzione).ProvideValue(null);
        }

        /// <summary>
        /// The page dictionary is searched first, then Application.Current.Resources. A key found
        /// in neither makes the indexer throw.
        /// </summary>
        private object StaticResource(string chiave)
        {
            if (Resources != null && Resources.TryGetValue(chiave, out var valore))
                return valore;
            return Application.Current.Resources[chiave];
        }
    }
}
