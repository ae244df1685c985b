/*
 * Builds the page's layout in code: a header with back button and date title, then a
 * pull-to-refresh row list or an empty-state panel, bound to view-model properties.
 */
using System.Windows.Input;
using MelroNex.Behaviors;
using MelroNex.Converters;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace MelroNex.Views {
    
    
    public partial class DettaglioDocumento : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// IsWaiting disables the whole page through NotBooleanConverter and shows the waiting
        /// animation, while ListaVuota switches between the row list and the empty panel.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("StringToColor", new StringToColorConverter());
            resources.Add("DescriptionToInitial", new DescriptionToInitialConverter());
            var focusTrigger = new Trigger(typeof(Entry)) {
                Property = VisualElement.IsFocusedProperty,
                Value = true
            };
            focusTrigger.Setters.Add(new Setter {
                Property = VisualElement.BackgroundColorProperty,
                Value = Color.Yellow
            });
            var entryStyle = new Style(typeof(Entry));
            entryStyle.Triggers.Add(focusTrigger);
            resources.Add(entryStyle);

            BackgroundColor = (Color)Application.Current.Resources["Nero"];
            SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            NavigationPage.SetHasNavigationBar(this, false);

            var rootGrid = new Grid();
            rootGrid.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWaiting", converter: new NotBooleanConverter()));

            var background = new BoxView();
            background.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            rootGrid.Children.Add(background);

            var contentGrid = new Grid();
            contentGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("100, *"));

            var backSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            var goBackServices = new XamlServiceProvider();
            goBackServices.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(
                new object[] { backSwipe, contentGrid, rootGrid, this },
                SwipeGestureRecognizer.CommandProperty,
                NameScope.GetNameScope(this)));
            backSwipe.Command = ((IMarkupExtension<ICommand>)new GoBackExtension()).ProvideValue(goBackServices);
            contentGrid.GestureRecognizers.Add(backSwipe);

            var headerGrid = new Grid();
            headerGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50, *, 50"));

            var backArea = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            var backTapBehavior = new ViewTappedButtonBehavior();
            backTapBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            backTapBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, new Binding("BackCommand"));
            backArea.Behaviors.Add(backTapBehavior);
            var backIcon = new SvgCachedImage();
            backIcon.Style = (Style)Application.Current.Resources["Back"];
            backArea.Children.Add(backIcon);
            headerGrid.Children.Add(backArea);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            titleLabel.Style = (Style)Application.Current.Resources["Titolo"];
            titleLabel.SetBinding(Label.TextProperty, new Binding("Data", stringFormat: "{0:dd/MM/yy}"));
            headerGrid.Children.Add(titleLabel);
            contentGrid.Children.Add(headerGrid);

            var refreshView = new RefreshView();
            Grid.SetRow(refreshView, 1);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsWaiting"));
            refreshView.SetDynamicResource(RefreshView.RefreshColorProperty, "PrimaryColor");
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshCommand"));

            var righeView = new CollectionView();
            righeView.SetBinding(VisualElement.IsVisibleProperty, new Binding("ListaVuota", converter: new NotBooleanConverter()));
            righeView.Margin = new Thickness(20, 20, 0, 0);
            righeView.BackgroundColor = Color.Transparent;
            righeView.SelectionMode = SelectionMode.None;
            righeView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ListaDaVisualizzare"));

            var righeTemplate = new DataTemplate();
            var righeTemplateLoader = new DettaglioDocumento.RigaDocumentoTemplate();
            righeTemplateLoader.parentValues = new object[] {
                    righeTemplate,
                    righeView,
                    refreshView,
                    contentGrid,
                    rootGrid,
                    this};
            righeTemplateLoader.root = this;
            ((IDataTemplate)righeTemplate).LoadTemplate = righeTemplateLoader.LoadDataTemplate;
            righeView.ItemTemplate = righeTemplate;
            refreshView.Content = righeView;
            contentGrid.Children.Add(refreshView);

            var emptyPanel = new StackLayout();
            Grid.SetRow(emptyPanel, 2);
            emptyPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ListaVuota"));
            emptyPanel.Margin = new Thickness(0, 0, 0, 0);
            var refreshSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            refreshSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, new Binding("RefreshCommand"));
            emptyPanel.GestureRecognizers.Add(refreshSwipe);

            var emptyLabel = new Label();
            emptyLabel.Style = (Style)Application.Current.Resources["StandarLabel"];
            emptyLabel.Margin = new Thickness(0, 0, 0, 0);
            emptyLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            emptyLabel.Text = "Nessun Documento";
            emptyPanel.Children.Add(emptyLabel);

            var emptyAnimation = new AnimationView();
            emptyAnimation.SetBinding(VisualElement.IsVisibleProperty, new Binding("ListaVuota"));
            emptyAnimation.Style = (Style)Application.Current.Resources["Waiting"];
            emptyAnimation.SetValue(AnimationView.AnimationProperty, "empty.json");
            emptyAnimation.SetBinding(VisualElement.IsEnabledProperty, new Binding("ListaVuota"));
            emptyPanel.Children.Add(emptyAnimation);
            contentGrid.Children.Add(emptyPanel);

            var waitingAnimation = new AnimationView();
            Grid.SetRowSpan(waitingAnimation, 3);
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWaiting"));
            waitingAnimation.Style = (Style)Application.Current.Resources["Waiting"];
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWaiting"));
            contentGrid.Children.Add(waitingAnimation);

            rootGrid.Children.Add(contentGrid);
            Content = rootGrid;
        }
    }
}
