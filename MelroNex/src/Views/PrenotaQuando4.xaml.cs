/*
 * Builds the whole booking "when" page in code instead of XAML: a header with a back button, a
 * translated title, connection dots and a countdown timer, then a row of steps and a horizontally
 * scrolling list of dates. Every dynamic part is bound by property name to the view model that
 * Prism autowires onto the page. The IsWaiting flag drives two opposite states: it disables the
 * content grid and shows a looping animation over it. Step and date items are built on demand by
 * the two nested loader classes, which call back into the page for their templates.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MelroNex.Behaviors;
using MelroNex.Converters;
using MelroNex.Helpers;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Prism.Mvvm;

namespace MelroNex.Views
{	
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class PrenotaQuando4 : ContentPage
	{
		/// <summary>
		/// The only child view kept in a field; every other view lives only inside the tree
		/// assigned to Content.
		/// </summary>
		AnimationView Animation;

		public PrenotaQuando4 ()
		{
			// Calls the private builder below, so every view and binding exists before the page is
			// shown.
			InitializeComponent ();
		}

		private void InitializeComponent ()
		{
			// Each key indexed from this dictionary must exist and hold the type it is cast to, or
			// building the page throws.
			var resources = Xamarin.Forms.Application.Current.Resources;

			BackgroundColor = (Color)resources["Nero"];
			On<iOS> ().SetUseSafeArea (true);
			// Autowiring sets the BindingContext that every string-path binding below resolves
			// against.
			ViewModelLocator.SetAutowireViewModel (this, true);
			Xamarin.Forms.NavigationPage.SetHasNavigationBar (this, false);

			var rootGrid = new Grid ();
			// The converter inverts the flag, so the page ignores input while IsWaiting is true.
			rootGrid.SetBinding (Grid.IsEnabledProperty, new Binding ("IsWaiting", converter: new NotBooleanConverter ()));

			var gradient = new BoxView ();
			// Unlike the styles read once by indexer, a dynamic resource follows later replacement
			// of the "Sfumatura" entry.
			gradient.SetDynamicResource (BoxView.StyleProperty, "Sfumatura");
			rootGrid.Children.Add (gradient);

			var contentGrid = new Grid
			{
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition { Height = 100 },
					new RowDefinition { Height = 80 },
					new RowDefinition { Height = GridLength.Star }
				}
			};

			var headerGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = 50 },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = 50 }
				}
			};
			Grid.SetColumnSpan (headerGrid, 5);

			var backButton = new Grid
			{
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			var backBehavior = new ViewTappedButtonBehavior ();
			backBehavior.SetValue (ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
			backBehavior.SetBinding (ViewTappedButtonBehavior.CommandProperty, new Binding ("BackCommand"));
			backButton.Behaviors.Add (backBehavior);

			var backIcon = new SvgCachedImage
			{
				Style = (Style)resources["Back"],
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("resource://MelroNex.Resources.back.svg")
			};
			backButton.Children.Add (backIcon);
			headerGrid.Children.Add (backButton);

			var titleLabel = new Label
			{
				Style = (Style)resources["Titolo"]
			};
			Grid.SetColumn (titleLabel, 1);
			// The markup extension is invoked directly with no service provider, and the binding
			// it returns becomes the title text.
			IMarkupExtension<BindingBase> titleText = new TranslateExtension { Text = "Quando" };
			titleLabel.SetBinding (Label.TextProperty, titleText.ProvideValue (null));
			headerGrid.Children.Add (titleLabel);

			// Paired with the dot below, which is bound to the same flag without the converter, so
			// exactly one dot shows for any flag value. The two dots share the colour binding and
			// differ only in top margin, 4 here against 2.
			var connectionDotAlt = new BoxView
			{
				WidthRequest = 4,
				HeightRequest = 4,
				Margin = new Thickness (0, 4, 2, 0),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				CornerRadius = new CornerRadius (2)
			};
			Grid.SetColumn (connectionDotAlt, 2);
			connectionDotAlt.SetBinding (BoxView.IsVisibleProperty, new Binding ("IsVisibleConnessioneSignalR", converter: new NotBooleanConverter ()));
			connectionDotAlt.SetBinding (BoxView.BackgroundColorProperty, new Binding ("ConnessioneSignalRColor"));
			headerGrid.Children.Add (connectionDotAlt);

			var connectionDot = new BoxView
			{
				WidthRequest = 4,
				HeightRequest = 4,
				Margin = new Thickness (0, 2, 2, 0),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				CornerRadius = new CornerRadius (2)
			};
			Grid.SetColumn (connectionDot, 2);
			connectionDot.SetBinding (BoxView.IsVisibleProperty, new Binding ("IsVisibleConnessioneSignalR"));
			connectionDot.SetBinding (BoxView.BackgroundColorProperty, new Binding ("ConnessioneSignalRColor"));
			headerGrid.Children.Add (connectionDot);

			var timerLayout = new StackLayout
			{
				WidthRequest = 45,
				HeightRequest = 40,
				Margin = new Thickness (0, 0, 15, 0),
				Padding = new Thickness (5),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn (timerLayout, 2);
			// The timer box shows only while the view model reports an active timer, and its
			// background follows TimerTextColor.
			timerLayout.SetBinding (StackLayout.IsVisibleProperty, new Binding ("TimerIsActive"));
			timerLayout.SetBinding (StackLayout.BackgroundColorProperty, new Binding ("TimerTextColor"));

			var clockBlackIcon = new SvgCachedImage
			{
				WidthRequest = 15,
				HeightRequest = 15,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("resource://MelroNex.Resources.clockblack.svg")
			};
			// The two clock icons are bound to the same flag, one inverted, so only one of them is
			// visible at a time.
			clockBlackIcon.SetBinding (SvgCachedImage.IsVisibleProperty, new Binding ("IsVisibleClockBlack"));
			timerLayout.Children.Add (clockBlackIcon);

			var clockIcon = new SvgCachedImage
			{
				WidthRequest = 15,
				HeightRequest = 15,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("resource://MelroNex.Resources.clock.svg")
			};
			clockIcon.SetBinding (SvgCachedImage.IsVisibleProperty, new Binding ("IsVisibleClockBlack", converter: new NotBooleanConverter ()));
			timerLayout.Children.Add (clockIcon);

			var timerLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = (OnPlatform<string>)resources["HelveticaNeue"]
			};
			timerLabel.SetBinding (Label.TextColorProperty, new Binding ("ColoreTestoTimer"));
			// The format appends a double quote mark, so a Time of 30 renders as 30".
			timerLabel.SetBinding (Label.TextProperty, new Binding ("Time", BindingMode.TwoWay, stringFormat: "{0}\""));
			timerLayout.Children.Add (timerLabel);

			headerGrid.Children.Add (timerLayout);
			contentGrid.Children.Add (headerGrid);

			var stepsLayout = new StackLayout
			{
				HeightRequest = 2,
				Margin = new Thickness (10, 30, 10, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal
			};
			Grid.SetRow (stepsLayout, 1);
			Grid.SetColumnSpan (stepsLayout, 5);
			// The steps row repeats its item template once per element of
			// ListaStepsDaVisualizzare, laid out horizontally.
			stepsLayout.SetBinding (BindableLayout.ItemsSourceProperty, new Binding ("ListaStepsDaVisualizzare"));
			var stepLoader = new StepItemTemplate { root = this };
			var stepTemplate = new DataTemplate (stepLoader.LoadDataTemplate);
			// Filled after the template wraps the loader's method but before any item is created,
			// so each load can reach the template, its host layout, both grids and the page.
			stepLoader.parentValues = new object[] { stepTemplate, stepsLayout, contentGrid, rootGrid, this };
			BindableLayout.SetItemTemplate (stepsLayout, stepTemplate);
			contentGrid.Children.Add (stepsLayout);

			var datesView = new CollectionView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RemainingItemsThreshold = 3,
				ItemsLayout = new LinearItemsLayout (ItemsLayoutOrientation.Horizontal)
			};
			Grid.SetRow (datesView, 2);
			Grid.SetColumnSpan (datesView, 5);
			// The command runs when no more than three items remain past the visible ones, which
			// lets the view model extend Elenco while scrolling.
			datesView.SetBinding (CollectionView.RemainingItemsThresholdReachedCommandProperty, new Binding ("AggiungiDataCommand"));
			datesView.SetBinding (CollectionView.ItemsSourceProperty, new Binding ("Elenco"));
			var dateLoader = new DataPostazioneItemTemplate { root = this };
			var dateTemplate = new DataTemplate (dateLoader.LoadDataTemplate);
			// Same wiring as the steps row, with the collection view as host.
			dateLoader.parentValues = new object[] { dateTemplate, datesView, contentGrid, rootGrid, this };
			datesView.ItemTemplate = dateTemplate;
			contentGrid.Children.Add (datesView);

			// Added last and spanning all three rows, the animation draws above the header, steps
			// and dates. It is visible and enabled under the same condition that disables the root
			// grid.
			Animation = new AnimationView ();
			Grid.SetRowSpan (Animation, 3);
			Grid.SetColumnSpan (Animation, 5);
			Animation.SetBinding (AnimationView.IsVisibleProperty, new Binding ("IsWaiting"));
			Animation.Style = (Style)resources["Waiting"];
			Animation.SetBinding (AnimationView.IsEnabledProperty, new Binding ("IsWaiting"));
			// Reverse mode plays the animation forward and then backward on each repeat instead of
			// restarting from the first frame.
			Animation.RepeatMode = RepeatMode.Reverse;
			contentGrid.Children.Add (Animation);

			rootGrid.Children.Add (contentGrid);
			Content = rootGrid;
		}

		/// <summary>The loaders of the step and station-day item templates: each builds its item from the page's template.</summary>
		class StepItemTemplate
		{
			/// <summary>
			/// Set at construction to the page that supplies the template.
			/// </summary>
			public PrenotaQuando4 root;
			public object[] parentValues;
			/// <summary>
			/// Every call asks the page for a template and creates fresh content from it, so no
			/// item shares its views with another.
			/// </summary>
			public object LoadDataTemplate () => root.CreateStepTemplate ().CreateContent ();
		}

		class DataPostazioneItemTemplate
		{
			public PrenotaQuando4 root;
			public object[] parentValues;
			/// <summary>
			/// Works like the step loader but takes the page's station-day template, and is called
			/// for each date the collection view realises.
			/// </summary>
			public object LoadDataTemplate () => root.CreateDataPostazioneTemplate ().CreateContent ();
		}
	}
}
