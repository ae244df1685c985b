/*
 * Builds, in code, the row template for the cart list on this page: each row is a grid bound to
 * one cart item, showing its image, description, price, quantity and amount, with fixed labels
 * supplied as localized bindings through Translate. Tapping a row sends the item to the
 * SelectItemCommand of the enclosing CarrelloViewModel. Colors and fonts are read from application
 * resources each time a row is created.
 */
using MelroNex.Helpers;
using MelroNex.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
	public partial class Carrello : ContentPage
	{
		public Carrello()
		{
			// InitializeComponent must run first because it creates ListaCarrello from the XAML;
			// touching it earlier would hit a null field.
			InitializeComponent();
			// The factory overload of DataTemplate calls LoadDataTemplate for every row it
			// realizes, so each row gets its own grid and bindings rather than a shared one.
			ListaCarrello.ItemTemplate = new DataTemplate(LoadDataTemplate);
		}

		/// <summary>
		/// Returns a fresh view tree for one row; its BindingContext becomes the cart item, which
		/// the plain property paths below read.
		/// </summary>
		object LoadDataTemplate()
		{
			// Column 0 is a fixed 80-unit image cell and column 1 takes the rest; rows 0 to 2 are
			// 40 + 20 + 20 = 80 units, matching the image box height, and row 3 sizes to its
			// content.
			var grid = new Grid
			{
				RowSpacing = 0,
				Margin = new Thickness(0, 0, 0, 0),
				ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("80, *"),
				RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("40, 20, 20, Auto"),
			};

			var tap = new TapGestureRecognizer();
			// The row's own BindingContext is the item, so the command is found by walking up to
			// the nearest ancestor whose BindingContext is a CarrelloViewModel.
			tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CarrelloViewModel))));
			// The path "." binds the whole item, so the command receives the tapped item as its
			// parameter.
			tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			grid.GestureRecognizers.Add(tap);

			var box = new BoxView { WidthRequest = 80, HeightRequest = 80, BackgroundColor = (Color)Application.Current.Resources["ColoreBoxArticolo"], CornerRadius = new CornerRadius(20, 0, 0, 0) };
			// Spanning rows 0 to 2 covers the 80 units those rows add up to.
			Grid.SetRowSpan(box, 3);
			grid.Children.Add(box);

			// Immagine Prodotto
			var immagine = new SvgCachedImage { WidthRequest = 65, HeightRequest = 65, DownsampleToViewSize = true, Margin = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			// The SvgCachedImage is drawn over the box in the same cells because it is added after
			// it.
			immagine.SetBinding(CachedImage.SourceProperty, "Immagine");
			Grid.SetRowSpan(immagine, 3);
			grid.Children.Add(immagine);

			// Dati
			var descrizione = new Label { FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = (Color)Application.Current.Resources["ColoreTesto"], Margin = new Thickness(10, 0, 0, 0), VerticalOptions = LayoutOptions.Start };
			descrizione.SetBinding(Label.TextProperty, "Descrizione");
			Grid.SetColumn(descrizione, 1);
			grid.Children.Add(descrizione);

			var prezzoEtichetta = new Label { FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["ColoreTesto"], Margin = new Thickness(0, 0, 5, 0), VerticalOptions = LayoutOptions.Start };
			// Translate yields a binding, not a string, so the text is set with SetBinding like
			// the data fields.
			prezzoEtichetta.SetBinding(Label.TextProperty, Translate("Prezzo"));
			var prezzo = new Label { FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["Giallo"] };
			prezzo.SetBinding(Label.TextProperty, "Prezzo");
			var prezzoValuta = new Label { FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["Giallo"] };
			prezzoValuta.SetBinding(Label.TextProperty, Translate("SimboloEuro"));

			// Holds the label, the value and the currency symbol side by side with no spacing,
			// placed in row 1, column 1.
			var rigaPrezzo = new StackLayout
			{
				Spacing = 0,
				Margin = new Thickness(10, 5, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = { prezzoEtichetta, prezzo, prezzoValuta }
			};
			Grid.SetRow(rigaPrezzo, 1);
			Grid.SetColumn(rigaPrezzo, 1);
			grid.Children.Add(rigaPrezzo);

			//Totali
			var quantitaEtichetta = new Label { FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["ColoreTesto"] };
			quantitaEtichetta.SetBinding(Label.TextProperty, Translate("QuantitaBreve"));
			var quantita = new Label { Margin = new Thickness(5, 0, 0, 0), FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["Giallo"] };
			quantita.SetBinding(Label.TextProperty, "Quantita");
			var rigaQuantita = new StackLayout { Spacing = 0, Margin = new Thickness(10, 0, 0, 0), Orientation = StackOrientation.Horizontal, Children = { quantitaEtichetta, quantita } };

			var importoEtichetta = new Label { Margin = new Thickness(10, 0, 5, 0), FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["ColoreTesto"] };
			importoEtichetta.SetBinding(Label.TextProperty, Translate("Importo"));
			var importo = new Label { FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["Giallo"] };
			importo.SetBinding(Label.TextProperty, "Importo");
			var importoValuta = new Label { FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["Giallo"] };
			importoValuta.SetBinding(Label.TextProperty, Translate("SimboloEuro"));
			var rigaImporto = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal, Children = { importoEtichetta, importo, importoValuta } };

			// Puts the quantity group and the amount group on one line in row 2, column 1.
			var rigaTotali = new StackLayout { Margin = new Thickness(0, 5, 0, 0), Orientation = StackOrientation.Horizontal, Children = { rigaQuantita, rigaImporto } };
			Grid.SetRow(rigaTotali, 2);
			Grid.SetColumn(rigaTotali, 1);
			grid.Children.Add(rigaTotali);

			// The only child of the Auto row, so its 20-unit height sets the gap below each item;
			// spanning both columns keeps the gap across the full width.
			var spaziatore = new BoxView { HeightRequest = 20, BackgroundColor = Color.Transparent };
			Grid.SetRow(spaziatore, 3);
			Grid.SetColumnSpan(spaziatore, 2);
			grid.Children.Add(spaziatore);

			return grid;
		}

		/// <summary>
		/// Casting to the generic IMarkupExtension interface gives a typed ProvideValue that
		/// returns a BindingBase; null is passed as the service provider.
		/// </summary>
		static BindingBase Translate(string key)
		{
			return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
		}
	}
}
