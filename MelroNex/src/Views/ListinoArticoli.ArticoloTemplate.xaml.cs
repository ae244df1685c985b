/*
 * Builds in code the view for one article row of the price list: a tappable grid with a coloured
 * corner bar, a loading spinner, a rounded image, the description with an on-sale badge, and a
 * price column. Each data-driven control binds to a property of the row's binding context, while
 * the tap is sent to SelectItemCommand on the nearest ancestor whose binding context is a
 * ListinoArticoliViewModel. InOfferta switches the price column between the normal price block and
 * the offer blocks. Colours and the font family are read from Application.Current.Resources while
 * the controls are created, so those keys must already be present.
 */
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;

namespace MelroNex.Views
{
    public partial class ListinoArticoli : ContentPage
    {
        /// <summary>
        /// Each call creates a new tree of controls and keeps nothing on the page, so the result
        /// can be built once for every row without controls being shared.
        /// </summary>
        private View LoadDataTemplate()
        {
            var tapArticolo = new TapGestureRecognizer();
            // The row's own binding context is the article, so a plain binding would look for
            // SelectItemCommand on the article; the relative source walks up the visual tree to
            // the page's view model instead. If no such ancestor exists, the command binding
            // resolves to nothing.
            tapArticolo.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModels.ListinoArticoliViewModel))));
            // The "." path passes the whole bound article as the command parameter, so the command
            // receives the tapped item.
            tapArticolo.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            // Columns are 85 for the image, star for the text and 100 for the prices; rows are 80
            // for the content and 20 for the separator. The recognizer sits on the outer grid, so
            // a tap anywhere in the row fires it.
            var layout = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = 85 }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 100 } },
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = 80 }, new RowDefinition { Height = 20 } },
                GestureRecognizers = { tapArticolo }
            };

            // No row or column is set, so the bar fills cell (0,0) behind the image, with only its
            // top-left corner rounded by 20.
            var barra = new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["ColoreBoxArticolo"],
                CornerRadius = new CornerRadius(20, 0, 0, 0),
            };

            layout.Children.Add(barra);

            // Also placed in cell (0,0); because it is added before the image, the image is drawn
            // on top of it.
            var activityIndicator = new ActivityIndicator
            {
                WidthRequest = 10,
                HeightRequest = 10,
                VerticalOptions = LayoutOptions.Center
            };
            // Only IsRunning is bound, so the spinner animates while IsVisibleActivityIndicator is
            // true.
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsVisibleActivityIndicator"));
            // The colour is a fixed hex value here, not one of the application resources.
            activityIndicator.SetValue(ActivityIndicator.ColorProperty, Color.FromHex("#C19556"));
            layout.Children.Add(activityIndicator);

            // A 65 by 65 image inside the 85 by 80 cell, so the cell leaves a margin around the
            // picture.
            var pancakeImageArticolo = new Xamarin.Forms.PancakeView.PancakeView
            {
                WidthRequest = 65,
                HeightRequest = 65,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new Image
                {
                    WidthRequest = 65,
                    HeightRequest = 65,
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            // Content is typed as View, but it holds the Image created above, so binding
            // Image.SourceProperty on it sets the picture from Immagine.
            pancakeImageArticolo.Content.SetBinding(Image.SourceProperty, new Binding("Immagine"));

            layout.Children.Add(pancakeImageArticolo);

            // Placed in column 1, row 0: the description takes the star row and the badge the auto
            // row beneath it, which collapses when the badge is hidden.
            var grigliaArticolo = new Grid
            {
                Margin = new Thickness(5, 0, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = GridLength.Auto } }
            };
            Grid.SetColumn(grigliaArticolo, 1);

            var nomeLabel = new Label
            {
                FontAttributes = FontAttributes.None,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                TextColor = (Color)Application.Current.Resources["ColoreTesto"],
            };
            // MaxLines 2 with tail truncation cuts a long description after the second line.
            nomeLabel.SetBinding(Label.TextProperty, new Binding("Descrizione"));

            grigliaArticolo.Children.Add(nomeLabel);

            var labelOfferta = new SvgCachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            Grid.SetRow(labelOfferta, 1);
            // Downsampling decodes the SVG at the 30 by 30 request instead of its full size.
            labelOfferta.SetValue(FFImageLoading.Forms.CachedImage.DownsampleToViewSizeProperty, true);
            // The SVG comes from an embedded resource in the MelroNex assembly, not from the bound
            // item.
            labelOfferta.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.onsaleyellow.svg"));

            // The badge shows only when InOfferta is true.
            labelOfferta.SetBinding(VisualElement.IsVisibleProperty, new Binding("InOfferta"));

            grigliaArticolo.Children.Add(labelOfferta);

            layout.Children.Add(grigliaArticolo);

            // Column 2 holds three stacks stacked vertically; hidden stacks take no space, so only
            // the visible price lines are laid out.
            var stackPrezzo = new StackLayout
            {
                Spacing = 5,

                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            Grid.SetColumn(stackPrezzo, 2);

            var stackPrezzoNormale = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var stkPrezzoLabel = new Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["Giallo"],
            };

            // This binding has no string format, so the value appears as its default text, unlike
            // the struck-through copy further down.
            stkPrezzoLabel.SetBinding(Label.TextProperty, new Binding("PrezzoVendita"));

            var stkEuroLabel = new Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["Giallo"],
                Text = $" €",
            };

            // Visibility follows InOfferta passed through NotBooleanConverter, whereas the two
            // offer blocks below bind InOfferta unchanged.
            stackPrezzoNormale.SetBinding(StackLayout.IsVisibleProperty, new Binding("InOfferta", converter: new Converters.NotBooleanConverter()));
            stackPrezzoNormale.Children.Add(stkPrezzoLabel);
            stackPrezzoNormale.Children.Add(stkEuroLabel);
            stackPrezzo.Children.Add(stackPrezzoNormale);

            var stackPrezzoOfferta = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            var stkPrezzoOffertaLabel = new Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["Giallo"],
            };

            var stkEuroOffertaLabel = new Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["Giallo"],
                Text = $" €",
            };

            // The offer price is bound without a format, shown as its default text.
            stkPrezzoOffertaLabel.SetBinding(Label.TextProperty, new Binding("PrezzoVenditaInOfferta"));

            stackPrezzoOfferta.SetBinding(StackLayout.IsVisibleProperty, new Binding("InOfferta"));
            stackPrezzoOfferta.Children.Add(stkPrezzoOffertaLabel);
            stackPrezzoOfferta.Children.Add(stkEuroOffertaLabel);
            stackPrezzo.Children.Add(stackPrezzoOfferta);

            var stckPrezzoStrikethrough = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            var stkPrezzoStrikethroughLabel = new Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["ColoreTestoStrikethrough"],
                TextDecorations = TextDecorations.Strikethrough,
            };

            var stkEuroStrikethroughLabel = new Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["ColoreTestoStrikethrough"],
                Text = $" €",
            };

            // The format "{0:##0.00}" always gives two decimals and at least one integer digit:
            // 12.5 becomes "12.50" and 0.5 becomes "0.50", with the separator taken from the
            // current culture.
            stkPrezzoStrikethroughLabel.SetBinding(Label.TextProperty, new Binding("PrezzoVendita", stringFormat: "{0:##0.00}"));

            // The original price is shown struck through, in Micro size, only alongside the offer
            // price.
            stckPrezzoStrikethrough.SetBinding(StackLayout.IsVisibleProperty, new Binding("InOfferta"));
            stckPrezzoStrikethrough.Children.Add(stkPrezzoStrikethroughLabel);
            stckPrezzoStrikethrough.Children.Add(stkEuroStrikethroughLabel);
            stackPrezzo.Children.Add(stckPrezzoStrikethrough);

            layout.Children.Add(stackPrezzo);

            // An empty grid with nothing set but its position, filling the 20-high second row
            // across all three columns.
            var gridSeparatore = new Grid();
            Grid.SetRow(gridSeparatore, 1);
            Grid.SetColumnSpan(gridSeparatore, 3);

            layout.Children.Add(gridSeparatore);

            // The caller receives the outer grid with all children and bindings attached; the
            // bindings take effect once a binding context is set.
            return layout;
        }
    }
}
