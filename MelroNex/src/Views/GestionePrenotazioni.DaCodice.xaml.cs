/*
 * Builds the whole page in code: it replaces the page resources, sets page flags, then assembles a
 * root grid with a shaded backdrop and an eight-row content grid holding the header, title, view
 * selector, sort selector, lists, empty-list message, add button, cancel-all button and waiting
 * animation. Nearly everything shown is driven by bindings to property and command names on the
 * view model that Prism attaches, so which list, message or button appears is decided by the view
 * model. Item views come from nested template classes, each given the chain of its ancestors up to
 * the page. Three static helpers read application resources, build translation bindings and make a
 * service provider for markup extensions.
 */
using MelroNex.Behaviors;
using MelroNex.Converters;
using MelroNex.Helpers;
using MelroNex.Models;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using Syncfusion.XForms.Border;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace MelroNex.Views
{
    public partial class GestionePrenotazioni : ContentPage
    {
        /// <summary>
        /// Replaces both Resources and Content, so anything set on them before the call is lost,
        /// except the one template entry carried over below.
        /// </summary>
        private void InitializeComponentDaCodice()
        {
            // The initializer runs before the assignment, so Resources["riservataTemplate"] is
            // read from the dictionary already on the page; that key must already be present there
            // or the lookup fails before the page is built.
            Resources = new ResourceDictionary
            {
                { "DateTimeOffsetToWeekDayString", new DateTimeOffsetToWeekDayStringShortConverter() },
                { "DateTimeOffsetToDayString", new DateTimeOffsetToDayStringConverter() },
                { "DateTimeOffsetToMonthString", new DateTimeOffsetToMonthStringConverter() },
                { "DateTimeOffsetToTimeString", new DateTimeOffsetToTimeStringConverter() },
                { "riservataTemplate", Resources["riservataTemplate"] }
            };
            // Looks the colour up in the application resources, not in the page dictionary just
            // created.
            BackgroundColor = StaticResource<Color>("Nero");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            // With autowiring on, Prism's ViewModelLocator sets the BindingContext, and every
            // string path bound below ("IsWaiting", "Titolo", "BackCommand" and so on) resolves
            // against that view model.
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            SetValue(NavigationPage.HasNavigationBarProperty, false);

            var rootGrid = new Grid();
            // While IsWaiting is true the converter yields false and the whole tree is disabled,
            // blocking taps on every control below it.
            rootGrid.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWaiting", converter: new NotBooleanConverter()));

            // Added to rootGrid before contentGrid, so the backdrop is drawn underneath all the
            // content.
            var sfumatura = new BoxView();
            sfumatura.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            rootGrid.Children.Add(sfumatura);

            // Rows used below: 0 header (fixed 100), 1 title, 2 view selector, 4 sort selector, 5
            // the lists, empty message and add button stacked on one another, 6 cancel-all. Row 5
            // is the only star row, so it takes all height left over by the auto rows.
            var contentGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(100) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // A right swipe anywhere on the content grid navigates to "MainPage". The extension's
            // ProvideValue gets a target provider whose object chain is the recognizer first, then
            // its ancestors outward to the page.
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            var navigateToMainPage = new NavigateToExtension();
            navigateToMainPage.SetValue(NavigateToExtension.NameProperty, "MainPage");
            swipe.Command = ((IMarkupExtension<ICommand>)navigateToMainPage).ProvideValue(
                ValueTargetProvider(SwipeGestureRecognizer.CommandProperty, swipe, contentGrid, rootGrid, this));
            contentGrid.GestureRecognizers.Add(swipe);

            // Header
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };

            // Sits in column 0 by default; a tap runs the view model's BackCommand with a scale
            // animation.
            var backGrid = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            var backBehavior = new ViewTappedButtonBehavior();
            backBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            backBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, "BackCommand");
            backGrid.Behaviors.Add(backBehavior);

            var backImage = new SvgCachedImage { Style = StaticResource<Style>("Back") };
            // The string is parsed by FFImageLoading's converter into an image source pointing at
            // the SVG embedded in the assembly.
            backImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.back.svg"));
            backGrid.Children.Add(backImage);
            headerGrid.Children.Add(backGrid);

            var headerLabel = new Label();
            Grid.SetColumn(headerLabel, 1);
            headerLabel.Style = StaticResource<Style>("Titolo");
            // Translate returns a binding, so the header text can change when the translation
            // source updates, not just once at build time.
            headerLabel.SetBinding(Label.TextProperty, Translate("LeMie"));
            headerGrid.Children.Add(headerLabel);
            contentGrid.Children.Add(headerGrid);

            var titoloLabel = new Label();
            Grid.SetRow(titoloLabel, 1);
            titoloLabel.Style = StaticResource<Style>("Titolo");
            // The negative top margin pulls the title up toward the header row above it.
            titoloLabel.Margin = new Thickness(0, -17, 0, 0);
            titoloLabel.SetBinding(Label.TextProperty, "Titolo");
            contentGrid.Children.Add(titoloLabel);

            // Views selector
            var elencoViewsScroll = new ScrollView
            {
                HeightRequest = 50,
                Margin = new Thickness(20, 30, 20, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(elencoViewsScroll, 2);

            var elencoViewsLayout = new StackLayout { Spacing = 0 };
            // One item is created per entry of ElencoViews through the item template set below.
            elencoViewsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ElencoViews");
            elencoViewsLayout.Orientation = StackOrientation.Horizontal;
            // LoadTemplate is called once for each item. parentValues lists the template, then the
            // layout, scroll, grid, root grid and page, innermost first, matching the element
            // nesting.
            var elencoViewsItemTemplate = new DataTemplate();
            ((IDataTemplate)elencoViewsItemTemplate).LoadTemplate = new ElencoViewsTemplate
            {
                parentValues = new object[] { elencoViewsItemTemplate, elencoViewsLayout, elencoViewsScroll, contentGrid, rootGrid, this },
                root = this
            }.LoadDataTemplate;
            BindableLayout.SetItemTemplate(elencoViewsLayout, elencoViewsItemTemplate);
            elencoViewsScroll.Content = elencoViewsLayout;
            contentGrid.Children.Add(elencoViewsScroll);

            // Sorting selector
            var ordinamentiGrid = new Grid();
            Grid.SetRow(ordinamentiGrid, 4);
            // The outer grid follows IsVisibleGridPrenotazioni while the inner scroll also needs
            // IsVisibleStorico. With only the first true, the grid keeps its 50 height and margins
            // but shows no sort options.
            ordinamentiGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGridPrenotazioni");
            ordinamentiGrid.HeightRequest = 50;
            ordinamentiGrid.Margin = new Thickness(20, 10, 20, 0);

            var ordinamentiScroll = new ScrollView();
            // Visible only when IsVisibleStorico is true, independent of the outer grid's flag.
            ordinamentiScroll.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleStorico");
            ordinamentiScroll.HorizontalOptions = LayoutOptions.Center;
            ordinamentiScroll.VerticalOptions = LayoutOptions.Center;
            ordinamentiScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            ordinamentiScroll.Orientation = ScrollOrientation.Horizontal;
            ordinamentiScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Never;

            var ordinamentiLayout = new StackLayout { Spacing = 0 };
            ordinamentiLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ListaOrdinamenti");
            ordinamentiLayout.Orientation = StackOrientation.Horizontal;
            var ordinamentiItemTemplate = new DataTemplate();
            ((IDataTemplate)ordinamentiItemTemplate).LoadTemplate = new OrdinamentiTemplate
            {
                parentValues = new object[] { ordinamentiItemTemplate, ordinamentiLayout, ordinamentiScroll, ordinamentiGrid, contentGrid, rootGrid, this },
                root = this
            }.LoadDataTemplate;
            BindableLayout.SetItemTemplate(ordinamentiLayout, ordinamentiItemTemplate);
            ordinamentiScroll.Content = ordinamentiLayout;
            ordinamentiGrid.Children.Add(ordinamentiScroll);
            contentGrid.Children.Add(ordinamentiGrid);

            // Bookings
            var prenotazioniLayout = new StackLayout();
            // Row 5 is shared by this layout, the requests list, the empty-list layout and the add
            // button. Their separate visibility bindings decide which ones show, and later
            // children draw on top of earlier ones.
            Grid.SetRow(prenotazioniLayout, 5);
            prenotazioniLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGridPrenotazioni");
            prenotazioniLayout.Margin = new Thickness(5, 0, 5, 0);

            var cancellaPrenotazioneLabel = new Label();
            // The hint appears only when ListaVuota is false, so it is shown above a non-empty
            // booking list and hidden when the empty message shows.
            cancellaPrenotazioneLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ListaVuota", converter: new NotBooleanConverter()));
            cancellaPrenotazioneLabel.Margin = new Thickness(0, 15, 0, 0);
            cancellaPrenotazioneLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            cancellaPrenotazioneLabel.VerticalOptions = LayoutOptions.Start;
            cancellaPrenotazioneLabel.HorizontalTextAlignment = TextAlignment.Center;
            cancellaPrenotazioneLabel.FontFamily = StaticResource<OnPlatform<string>>("HelveticaNeue");
            cancellaPrenotazioneLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            cancellaPrenotazioneLabel.TextColor = StaticResource<Color>("ColoreTesto");
            cancellaPrenotazioneLabel.SetBinding(Label.TextProperty, Translate("CancellaPrenotazioneMsg"));
            prenotazioniLayout.Children.Add(cancellaPrenotazioneLabel);

            var prenotazioniView = new CollectionView
            {
                Margin = new Thickness(25, 25, 0, 0),
                BackgroundColor = Color.Transparent,
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                SelectionMode = SelectionMode.None
            };
            prenotazioniView.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");
            var prenotazioniItemTemplate = new DataTemplate();
            ((IDataTemplate)prenotazioniItemTemplate).LoadTemplate = new PrenotazioniTemplate
            {
                parentValues = new object[] { prenotazioniItemTemplate, prenotazioniView, prenotazioniLayout, contentGrid, rootGrid, this },
                root = this
            }.LoadDataTemplate;
            prenotazioniView.ItemTemplate = prenotazioniItemTemplate;
            prenotazioniLayout.Children.Add(prenotazioniView);
            contentGrid.Children.Add(prenotazioniLayout);

            // Requests
            var richiesteView = new CollectionView();
            Grid.SetRow(richiesteView, 5);
            richiesteView.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGridRichieste");
            richiesteView.Margin = new Thickness(25, 25, 0, 0);
            richiesteView.BackgroundColor = Color.Transparent;
            richiesteView.ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem;
            richiesteView.SelectionMode = SelectionMode.None;
            // Bound to a different source than the bookings list; both share row 5 and are told
            // apart by IsVisibleGridRichieste versus IsVisibleGridPrenotazioni.
            richiesteView.SetBinding(ItemsView.ItemsSourceProperty, "ListaRichiesteDaVisualizzare");
            var richiesteItemTemplate = new DataTemplate();
            ((IDataTemplate)richiesteItemTemplate).LoadTemplate = new RichiesteTemplate
            {
                parentValues = new object[] { richiesteItemTemplate, richiesteView, contentGrid, rootGrid, this },
                root = this
            }.LoadDataTemplate;
            richiesteView.ItemTemplate = richiesteItemTemplate;
            contentGrid.Children.Add(richiesteView);

            // Empty list
            var listaVuotaLayout = new StackLayout();
            Grid.SetRow(listaVuotaLayout, 5);
            // Shown when ListaVuota is true, the same flag that hides the delete hint inside the
            // bookings layout.
            listaVuotaLayout.SetBinding(VisualElement.IsVisibleProperty, "ListaVuota");
            listaVuotaLayout.Margin = new Thickness(5, 0, 0, 0);

            var nienteDaVisualizzareLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = StaticResource<OnPlatform<string>>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = StaticResource<Color>("Giallo")
            };
            nienteDaVisualizzareLabel.SetBinding(Label.TextProperty, Translate("NienteDaVisualizzare"));
            listaVuotaLayout.Children.Add(nienteDaVisualizzareLabel);
            contentGrid.Children.Add(listaVuotaLayout);

            // New booking button
            NuovaPrenotazioneDaGestionePrenotazioni = new SvgCachedImage();
            Grid.SetRow(NuovaPrenotazioneDaGestionePrenotazioni, 5);
            NuovaPrenotazioneDaGestionePrenotazioni.SetBinding(VisualElement.IsVisibleProperty, "IsVisiblePrenota");
            NuovaPrenotazioneDaGestionePrenotazioni.Style = StaticResource<Style>("Plus");
            NuovaPrenotazioneDaGestionePrenotazioni.Margin = new Thickness(0, 0, 20, 20);
            // End alignment on both axes plus the right and bottom margins place the button in the
            // lower-right corner of row 5, floating over whichever list is visible.
            NuovaPrenotazioneDaGestionePrenotazioni.HorizontalOptions = LayoutOptions.End;
            NuovaPrenotazioneDaGestionePrenotazioni.VerticalOptions = LayoutOptions.End;
            NuovaPrenotazioneDaGestionePrenotazioni.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.plus.svg"));

            var plusBehavior = new ViewTappedButtonBehavior();
            plusBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            NuovaPrenotazioneDaGestionePrenotazioni.Behaviors.Add(plusBehavior);

            var plusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // A single tap both raises the Tapped handler in this class and runs the bound
            // AddCommand; either side changing behaviour affects what one tap does.
            plusTap.Tapped += NuovaPrenotazioneDaGestionePrenotazioni_Tapped;
            plusTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddCommand");
            NuovaPrenotazioneDaGestionePrenotazioni.GestureRecognizers.Add(plusTap);
            contentGrid.Children.Add(NuovaPrenotazioneDaGestionePrenotazioni);

            // Cancel all bookings
            var cancellaTuttoGrid = new Grid();
            Grid.SetRow(cancellaTuttoGrid, 6);
            cancellaTuttoGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGridPrenotazioni");

            var cancellaTuttoBorder = new SfBorder();
            // The red-bordered button shows only when IsVisibleGridPrenotazioni on the parent grid
            // and IsVisibleBtnCancellaTutto are both true.
            cancellaTuttoBorder.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleBtnCancellaTutto");
            cancellaTuttoBorder.HeightRequest = 70;
            cancellaTuttoBorder.Margin = new Thickness(20);
            cancellaTuttoBorder.SetValue(SfBorder.BackgroundColorProperty, Color.Transparent);
            cancellaTuttoBorder.SetValue(SfBorder.BorderColorProperty, Color.Red);
            cancellaTuttoBorder.SetValue(SfBorder.BorderWidthProperty, 0.5);

            var cancellaTuttoLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontFamily = StaticResource<OnPlatform<string>>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Red
            };
            cancellaTuttoLabel.SetBinding(Label.TextProperty, Translate("CancellaTutteLePrenotazioni"));

            var cancellaTuttoBehavior = new ViewTappedButtonBehavior();
            cancellaTuttoBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            // The tap behaviour is attached to the label inside the border, not to the border, so
            // the label's area is what responds to taps.
            cancellaTuttoBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, "CancellaTutteLePrenotazioniCommand");
            cancellaTuttoLabel.Behaviors.Add(cancellaTuttoBehavior);

            cancellaTuttoBorder.SetValue(ContentView.ContentProperty, cancellaTuttoLabel);
            cancellaTuttoGrid.Children.Add(cancellaTuttoBorder);
            contentGrid.Children.Add(cancellaTuttoGrid);

            // Waiting animation
            var waitingAnimation = new AnimationView();
            // Starting at row 0 and spanning 7 rows, the animation covers rows 0 through 6. Added
            // last to contentGrid, it is drawn over every other element there.
            Grid.SetRowSpan(waitingAnimation, 7);
            // Both visibility and enablement follow IsWaiting, so the animation is hidden and
            // disabled whenever no wait is in progress.
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            waitingAnimation.Style = StaticResource<Style>("Waiting");
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            contentGrid.Children.Add(waitingAnimation);

            rootGrid.Children.Add(contentGrid);
            // Content is set only after the whole tree is built, so the page receives the finished
            // hierarchy in a single assignment.
            Content = rootGrid;
        }

        /// <summary>
        /// Reads only Application.Current.Resources, never the page dictionary. The direct cast
        /// throws if the stored value is not of type T, for example asking for Color under a key
        /// that holds a Style.
        /// </summary>
        private static T StaticResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// ProvideValue is given a null service provider, so this helper only works while
        /// TranslateExtension needs no services to build its binding.
        /// </summary>
        private static BindingBase Translate(string text)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        /// <summary>
        /// The first element of objectAndParents is the target object and the rest are its
        /// ancestors outward. For the swipe, the target is the recognizer, followed by contentGrid,
        /// rootGrid and the page.
        /// </summary>
        private static IServiceProvider ValueTargetProvider(object targetProperty, params object[] objectAndParents)
        {
            var serviceProvider = new XamlServiceProvider();
            // No name scope is passed, so the provider cannot resolve named elements. The same
            // instance is registered below under both service types.
            var valueTarget = new SimpleValueTargetProvider(objectAndParents, targetProperty, null);
            serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
            serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
            return serviceProvider;
        }
    }
}
