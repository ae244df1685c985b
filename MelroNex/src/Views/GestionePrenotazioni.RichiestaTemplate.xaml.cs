/*
 * Builds in code the data template for one list item: a tappable grid row with a left icon, the
 * date split into weekday, day and month, the time on the right, and a thin separator underneath.
 * Every displayed value is bound to the item's DataOra and IsPersonalizzata properties. A tap runs
 * SelectRichiestaCommand on the enclosing GestionePrenotazioniViewModel. Colours, fonts and
 * converters come from GetStaticResource, which checks the page's resources first and then the
 * application's.
 */
using MelroNex.Converters;
using MelroNex.ViewModels;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestionePrenotazioni : ContentPage
    {
        private DataTemplate CreateRichiestaTemplate()
        {
            // The factory overload makes each item view its own fresh element tree, because
            // CreateRichiestaView runs again for every view the template produces. The item's
            // binding context is applied later by whatever hosts the template.
            return new DataTemplate(CreateRichiestaView);
        }

        private object CreateRichiestaView()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Three columns: the auto-sized icon, a star column that takes the remaining width for
            // the date, and an auto-sized time column. The star row holds the content and the auto
            // row holds the separator.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var tap = new TapGestureRecognizer();
            // The row's binding context is the item, not the page view model.
            // FindAncestorBindingContext therefore walks up to the first ancestor whose
            // BindingContext is a GestionePrenotazioniViewModel to reach the command, while "."
            // passes the tapped item itself as the parameter.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectRichiestaCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(GestionePrenotazioniViewModel))));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            // Both icons sit in the same cell and load the same SVG. Their visibility bindings use
            // IsPersonalizzata, one through NotBooleanConverter and one directly, and they differ
            // only in how they are coloured.
            var iconaStandard = new SvgCachedImage
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.garbage.svg")
            };
            Grid.SetRow(iconaStandard, 0);
            Grid.SetColumn(iconaStandard, 0);
            iconaStandard.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPersonalizzata", converter: new NotBooleanConverter()));
            // The cast unboxes the resource to Color. If the key is found in neither dictionary,
            // GetStaticResource returns null and this cast throws a NullReferenceException.
            iconaStandard.SetValue(IconTintColorEffect.TintColorProperty, (Color)GetStaticResource("ColoreIcone"));
            grid.Children.Add(iconaStandard);

            var iconaPersonalizzata = new SvgCachedImage
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.garbage.svg")
            };
            Grid.SetRow(iconaPersonalizzata, 0);
            Grid.SetColumn(iconaPersonalizzata, 0);
            iconaPersonalizzata.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPersonalizzata"));
            // This icon is recoloured by an image transformation that paints it solid white,
            // instead of by the tint effect used on the other icon.
            iconaPersonalizzata.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#FFFFFF" });
            grid.Children.Add(iconaPersonalizzata);

            // With End alignment, the stack hugs the right edge of the star column, next to the
            // time. It has no row set, so it stays in row 0.
            var dataStack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 20, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(dataStack, 1);

            var giornoSettimana = new Label
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (OnPlatform<string>)GetStaticResource("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)GetStaticResource("ColoreTesto")
            };
            // All three date labels bind the same DataOra value, each through a different
            // converter taken from resources. Casting a missing resource gives a null converter,
            // so the binding then applies no conversion.
            giornoSettimana.SetBinding(Label.TextProperty, new Binding("DataOra", converter: (IValueConverter)GetStaticResource("DateTimeOffsetToWeekDayString")));
            dataStack.Children.Add(giornoSettimana);

            var giorno = new Label
            {
                Margin = new Thickness(5, 0, 5, 0),
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (OnPlatform<string>)GetStaticResource("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)GetStaticResource("ColoreTesto")
            };
            giorno.SetBinding(Label.TextProperty, new Binding("DataOra", converter: (IValueConverter)GetStaticResource("DateTimeOffsetToDayString")));
            dataStack.Children.Add(giorno);

            var mese = new Label
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (OnPlatform<string>)GetStaticResource("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)GetStaticResource("ColoreTesto")
            };
            mese.SetBinding(Label.TextProperty, new Binding("DataOra", converter: (IValueConverter)GetStaticResource("DateTimeOffsetToMonthString")));
            dataStack.Children.Add(mese);

            grid.Children.Add(dataStack);

            var ora = new Label
            {
                Margin = new Thickness(0, 0, 20, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (OnPlatform<string>)GetStaticResource("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)GetStaticResource("ColoreTesto")
            };
            // Column 2 is auto-sized, so the time takes only the width its text needs.
            Grid.SetColumn(ora, 2);
            ora.SetBinding(Label.TextProperty, new Binding("DataOra", converter: (IValueConverter)GetStaticResource("DateTimeOffsetToTimeString")));
            grid.Children.Add(ora);

            var separatore = new BoxView
            {
                HeightRequest = 0.5,
                Margin = new Thickness(0, 10, 0, 10),
                BackgroundColor = (Color)GetStaticResource("ColoreBarraSeparazione")
            };
            // Row 1 with a span of 3 columns stretches the half-unit line under the whole row. Its
            // vertical margins set the space between items.
            Grid.SetRow(separatore, 1);
            Grid.SetColumnSpan(separatore, 3);
            grid.Children.Add(separatore);

            return grid;
        }

        private object GetStaticResource(string key)
        {
            // Page resources take precedence over application resources with the same key. A key
            // absent from both yields null rather than an exception.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
