/*
 * Builds the page's view tree in code, binding it to an autowired view model: a header, a search
 * bar that runs FiltroCommand on each text change, lock icons chosen by bindings, and a
 * refreshable list or empty-list label. Markup extensions get their context from
 * ValueTargetProvider.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MelroNex.Behaviors;
using MelroNex.Converters;
using MelroNex.CustomControls;
using MelroNex.Helpers;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Lottie.Forms;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views {
    public partial class ElencoAbbonamenti : ContentPage {
        private void InitializeComponent() {
            BackgroundColor = (Color)Application.Current.Resources["Nero"];
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            ViewTappedButtonBehavior ScaleOnTap(string commandPath) {
                var behavior = new ViewTappedButtonBehavior();
                behavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
                behavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, commandPath);
                return behavior;
            }

            var rootGrid = new Grid();
            rootGrid.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWaiting", converter: new NotBooleanConverter()));

            var background = new BoxView();
            background.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            rootGrid.Children.Add(background);

            var contentGrid = new Grid {
                RowDefinitions = {
                    new RowDefinition { Height = 100 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var swipeBack = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            var navigateToMain = new NavigateToExtension();
            navigateToMain.SetValue(NavigateToExtension.NameProperty, "MainPage");
            swipeBack.Command = ((IMarkupExtension<ICommand>)navigateToMain).ProvideValue(
                ValueTargetProvider(SwipeGestureRecognizer.CommandProperty, swipeBack, contentGrid, rootGrid, this));
            contentGrid.GestureRecognizers.Add(swipeBack);

            // Header
            var headerGrid = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }
            };

            var backButton = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            backButton.Behaviors.Add(ScaleOnTap("BackCommand"));
            var backIcon = new SvgCachedImage { Style = (Style)Application.Current.Resources["Back"] };
            backIcon.SetValue(CachedImage.SourceProperty,
                new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.back.svg"));
            backButton.Children.Add(backIcon);
            headerGrid.Children.Add(backButton);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            titleLabel.Style = (Style)Application.Current.Resources["Titolo"];
            titleLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Abbonamenti" }).ProvideValue(
                ValueTargetProvider(Label.TextProperty, titleLabel, headerGrid, contentGrid, rootGrid, this)));
            headerGrid.Children.Add(titleLabel);
            contentGrid.Children.Add(headerGrid);

            // Search
            var searchGrid = new Grid {
                Margin = new Thickness(20, 0, 20, 0),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(searchGrid, 1);

            var searchBar = new SearchBarWithoutBorders {
                Style = (Style)Application.Current.Resources["BarraDiRicerca"],
                Margin = new Thickness(0, 0, 10, 0),
                BackgroundColor = Device.RuntimePlatform == Device.iOS ? Color.Transparent : Color.FromHex("#b4b7b7"),
                AutomationId = "SearchBar"
            };
            searchBar.SetBinding(SearchBar.PlaceholderProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Cerca" }).ProvideValue(
                ValueTargetProvider(SearchBar.PlaceholderProperty, searchBar, searchGrid, contentGrid, rootGrid, this)));
            searchBar.PlaceholderColor = Color.FromHex("#9A9C9C");
            searchBar.TextColor = Device.RuntimePlatform == Device.iOS ? Color.FromHex("#9A9C9C") : Color.FromHex("#232b2b");
            searchBar.SetBinding(SearchBar.TextProperty, "TestoRicerca");
            var filterBehavior = new Prism.Behaviors.EventToCommandBehavior { EventName = "TextChanged" };
            filterBehavior.SetBinding(Prism.Behaviors.EventToCommandBehavior.CommandProperty, "FiltroCommand");
            searchBar.Behaviors.Add(filterBehavior);
            searchGrid.Children.Add(searchBar);

            var lockPanel = new Xamarin.Forms.PancakeView.PancakeView();
            lockPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPersonalizzata", converter: new NotBooleanConverter()));
            Grid.SetColumn(lockPanel, 1);
            var lockIcon = new SvgCachedImage();
            lockIcon.SetBinding(VisualElement.IsVisibleProperty, "LockIsVisible");
            lockIcon.Style = (Style)Application.Current.Resources["lock"];
            lockIcon.WidthRequest = 30;
            lockIcon.HeightRequest = 30;
            lockIcon.SetValue(Xamarin.CommunityToolkit.Effects.IconTintColorEffect.TintColorProperty, (Color)Application.Current.Resources["ColoreIconeConferma"]);
            lockIcon.Behaviors.Add(ScaleOnTap("LockCommand"));
            lockPanel.Content = lockIcon;
            searchGrid.Children.Add(lockPanel);

            var customLockPanel = new Xamarin.Forms.PancakeView.PancakeView();
            customLockPanel.SetBinding(VisualElement.IsVisibleProperty, "IsPersonalizzata");
            Grid.SetColumn(customLockPanel, 1);
            var customLockIcon = new SvgCachedImage();
            customLockIcon.SetBinding(VisualElement.IsVisibleProperty, "LockIsVisible");
            customLockIcon.Style = (Style)Application.Current.Resources["lock"];
            customLockIcon.WidthRequest = 30;
            customLockIcon.HeightRequest = 30;
            customLockIcon.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#C19556" });
            customLockIcon.Behaviors.Add(ScaleOnTap("LockCommand"));
            customLockPanel.Content = customLockIcon;
            searchGrid.Children.Add(customLockPanel);

            var lockButton = new SvgCachedImage();
            Grid.SetColumn(lockButton, 1);
            lockButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("LockIsVisible", converter: new NotBooleanConverter()));
            lockButton.WidthRequest = 30;
            lockButton.HeightRequest = 30;
            lockButton.HorizontalOptions = LayoutOptions.Center;
            lockButton.VerticalOptions = LayoutOptions.Center;
            lockButton.SetValue(CachedImage.SourceProperty,
                new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.lock.svg"));
            lockButton.Behaviors.Add(ScaleOnTap("LockCommand"));
            searchGrid.Children.Add(lockButton);
            contentGrid.Children.Add(searchGrid);

            // List
            var refreshView = new RefreshView();
            Grid.SetRow(refreshView, 2);
            refreshView.SetBinding(VisualElement.IsVisibleProperty, new Binding("ListaIsEmpty", converter: new NotBooleanConverter()));
            refreshView.Margin = new Thickness(20, 20, 0, 0);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.RefreshColor = (Color)Application.Current.Resources["PrimaryColor"];
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var listGrid = new Grid();
            var abbonamentiView = new CollectionView { HorizontalOptions = LayoutOptions.FillAndExpand };
            abbonamentiView.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");
            abbonamentiView.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical);

            var templateLoader = new ElencoAbbonamenti.AbbonamentoTemplate();
            var abbonamentoTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { abbonamentoTemplate, abbonamentiView, listGrid, refreshView, contentGrid, rootGrid, this };
            templateLoader.root = this;
            abbonamentiView.ItemTemplate = abbonamentoTemplate;

            listGrid.Children.Add(abbonamentiView);
            refreshView.Content = listGrid;
            contentGrid.Children.Add(refreshView);

            var emptyLabel = new Label();
            Grid.SetRow(emptyLabel, 2);
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty, "ListaIsEmpty");
            emptyLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            emptyLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            emptyLabel.FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"];
            emptyLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            emptyLabel.TextColor = (Color)Application.Current.Resources["PrimaryColor"];
            emptyLabel.SetBinding(Label.TextProperty, "TestoListaVuota");
            contentGrid.Children.Add(emptyLabel);

            var waitingAnimation = new AnimationView();
            Grid.SetRowSpan(waitingAnimation, 3);
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            waitingAnimation.Style = (Style)Application.Current.Resources["Waiting"];
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            contentGrid.Children.Add(waitingAnimation);

            rootGrid.Children.Add(contentGrid);
            Content = rootGrid;
        }

        /// <summary>
        /// objectAndParents lists the target first, then its ancestors up to the page, matching the
        /// order XAML supplies to markup extensions.
        /// </summary>
        private IServiceProvider ValueTargetProvider(object targetProperty, params object[] objectAndParents) {
            var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget),
                new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(objectAndParents, targetProperty, Xamarin.Forms.Internals.NameScope.GetNameScope(this)));
            return serviceProvider;
        }
    }
}
