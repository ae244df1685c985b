/*
 * Builds one list item view in code and returns it as a Grid whose bindings are left unresolved
 * until the grid gets a binding context. Each label, image and icon reads a property of that
 * context, such as Descrizione, Indirizzo, Distanza, Logo, Colore, InAttesa, Registrato, Listino
 * and AppPersonalizzata. Tapping the grid runs SelectItemCommand, found on the nearest ancestor
 * whose binding context is a SceltaBarbiereViewModel, with the item itself as the parameter. Fonts
 * and colours are read from Application.Current.Resources on every call, so those keys must be
 * loaded before the first item is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using ImageCircle.Forms.Plugin.Abstractions;
using MelroNex.Converters;
using MelroNex.ViewModels;

namespace MelroNex.Views
{
    public partial class SceltaBarbiere : ContentPage
    {
        private sealed partial class BarbiereItemTemplate
        {
            /// <summary>
            /// Every call creates a new, independent set of views. The object return type matches
            /// the Func&lt;object&gt; that a Xamarin.Forms DataTemplate accepts.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Column 0 holds the images, column 1 stretches for the text and column 2 fits the
                // status icons. The fixed rows of 40 and 30 hold the content, and the auto row
                // below holds only the separator line.
                var g = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 80,

                    Margin = new Thickness(5, 5, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 40 },
                        new RowDefinition { Height = 30 },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                // One recognizer on the whole grid, so a tap anywhere in the row counts.
                var tap = new TapGestureRecognizer();
                // The command is found by walking up the visual tree to the first ancestor whose
                // BindingContext is a SceltaBarbiereViewModel, not on the item. If no such
                // ancestor exists, the command stays unset and the tap does nothing.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SceltaBarbiereViewModel))));
                // "." passes the item's whole binding context as the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                g.GestureRecognizers.Add(tap);

                // This image has no visibility binding and shares column 0, rows 0 to 1, with the
                // round picture added after it. Because later children draw on top, the picture
                // covers it whenever the picture is visible.
                var tintedImage = new Image
                {
                    StyleId = "tintedImage",
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetRowSpan(tintedImage, 2);

                // The tint comes from the item's Colore string, turned into a Color by
                // StringToColorConverter and applied through the toolkit's tint effect.
                Style backgroundStyle = new Style(typeof(Image))
                {
                    Setters = {
                        new Setter {
                            Property = IconTintColorEffect.TintColorProperty,
                            Value = new Binding("Colore", converter: new StringToColorConverter()),
                        },

                    },
                };
                tintedImage.Style = backgroundStyle;
                tintedImage.Source = ImageSource.FromFile("nuser.png");

                g.Children.Add(tintedImage);



                // A 50x50 round image filled with AspectFill, so non-square logos are cropped
                // rather than stretched.
                var picture = new CircleImage()
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Center,

                    Aspect = Aspect.AspectFill
                };
                Grid.SetRowSpan(picture, 2);
                // IsVisible is bound to the negation of IsVisibleLogo, so the picture is hidden
                // when IsVisibleLogo is true.
                Style defaultImageVisbleStyle = new Style(typeof(CircleImage))
                {
                    Setters = {
                        new Setter {
                            Property = IsVisibleProperty,
                            Value = new Binding("IsVisibleLogo", converter: new NotBooleanConverter()),
                        },

                    },
                };
                picture.Style = defaultImageVisbleStyle;
                picture.SetBinding(Xamarin.Forms.Image.SourceProperty, new Binding("Logo"));
                g.Children.Add(picture);



                // The name sits in column 1 and, with no row set, in row 0.
                var lblNome = new Label();
                Grid.SetColumn(lblNome, 1);
                lblNome.VerticalOptions = LayoutOptions.Center;
                // A direct resource lookup. It throws if "HelveticaNeue" is missing from
                // Application.Current.Resources, and the cast fails if the value is not the theme's
                // OnPlatform<string>. The same holds for the colour keys used below.
                lblNome.FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"];
                lblNome.Margin = new Thickness(10, 0, 2, 0);
                // The platform's "Small" size, so the actual point size differs by device.
                lblNome.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                lblNome.SetBinding(Label.TextProperty, "Descrizione");
                lblNome.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["ColoreTesto"];

                // One line with tail truncation keeps long names from pushing the row past its
                // fixed height.
                lblNome.LineBreakMode = Xamarin.Forms.LineBreakMode.TailTruncation;
                lblNome.MaxLines = 1;
                g.Children.Add(lblNome);

                // The address and the distance share the 30-high second row, so both use the Micro
                // size and the address is cut to one line.
                var lblIndirizzo = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],

                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    TextColor = (Color)Xamarin.Forms.Application.Current.Resources["ColoreTesto"],

                    LineBreakMode = Xamarin.Forms.LineBreakMode.TailTruncation,
                    MaxLines = 1
                };
                lblIndirizzo.SetBinding(Label.TextProperty, "Indirizzo");

                var lblDistanza = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["HelveticaNeue"],

                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    TextColor = (Color)Xamarin.Forms.Application.Current.Resources["ColoreTesto"],
                };
                // Visibility depends on the MoreThanZeroToBool converter from the application
                // resources. If that key is absent, the converter is null and the raw Distanza value
                // is bound to IsVisible without conversion (0 gives false).
                Application.Current.Resources.TryGetValue("MoreThanZeroToBool", out var moreThanZeroToBool);
                lblDistanza.SetBinding(VisualElement.IsVisibleProperty, new Binding("Distanza", converter: moreThanZeroToBool as IValueConverter));
                // The value is formatted with one decimal, so a Distanza of 3.456 shows as "Km
                // 3.5".
                lblDistanza.SetBinding(Label.TextProperty, new Binding("Distanza", stringFormat: "Km {0:0.0}"));

                // Spacing 0 and a left margin of 10 line this text up with the name label above
                // it.
                var infoStack = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(10, 2, 2, 0),
                    Children =
                    {
                        lblIndirizzo,
                        lblDistanza
                    }
                };
                Grid.SetRow(infoStack, 1);
                Grid.SetColumn(infoStack, 1);
                g.Children.Add(infoStack);

                var imgInAttesa = new SvgCachedImage
                {
                    WidthRequest = 15,
                    HeightRequest = 15,
                    Margin = new Thickness(0, 0, 0, 0),

                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.absencewhite.svg")
                };
                imgInAttesa.SetBinding(VisualElement.IsVisibleProperty, "InAttesa");

                var imgRegistrato = new SvgCachedImage
                {
                    WidthRequest = 15,
                    HeightRequest = 15,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.userwhite.svg"),
                };
                imgRegistrato.SetBinding(VisualElement.IsVisibleProperty, "Registrato");
                // The ColoreIcone tint is applied through the effect when the view is displayed.
                imgRegistrato.SetValue(IconTintColorEffect.TintColorProperty, (Color)Xamarin.Forms.Application.Current.Resources["ColoreIcone"]);
                var pnlRegistrato = new Xamarin.Forms.PancakeView.PancakeView { Content = imgRegistrato };
                // The panel shows only when AppPersonalizzata is false, so this tinted icon
                // appears only when Registrato is true and AppPersonalizzata is false.
                pnlRegistrato.SetBinding(VisualElement.IsVisibleProperty, new Binding("AppPersonalizzata", converter: new NotBooleanConverter()));

                // This is the counterpart used when AppPersonalizzata is true. It is tinted solid
                // white by a TintTransformation at load time instead of by the effect. Exactly one
                // of the two panels is visible for any item.
                var imgRegistratoPersonalizzata = new SvgCachedImage
                {
                    WidthRequest = 15,
                    HeightRequest = 15,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.userwhite.svg"),
                    Transformations = { new TintTransformation { EnableSolidColor = true, HexColor = "#FFFFFF" } },
                };
                imgRegistratoPersonalizzata.SetBinding(VisualElement.IsVisibleProperty, "Registrato");
                var pnlRegistratoPersonalizzata = new Xamarin.Forms.PancakeView.PancakeView { Content = imgRegistratoPersonalizzata };
                pnlRegistratoPersonalizzata.SetBinding(VisualElement.IsVisibleProperty, "AppPersonalizzata");

                // The same pair pattern as the registered icon, driven by Listino instead of
                // Registrato.
                var imgListino = new SvgCachedImage
                {
                    WidthRequest = 15,
                    HeightRequest = 15,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.money.svg"),
                };
                imgListino.SetBinding(VisualElement.IsVisibleProperty, "Listino");
                imgListino.SetValue(IconTintColorEffect.TintColorProperty, (Color)Xamarin.Forms.Application.Current.Resources["ColoreIcone"]);
                var pnlListino = new Xamarin.Forms.PancakeView.PancakeView { Content = imgListino };
                // Visible only when AppPersonalizzata is false, the opposite of the panel below.
                pnlListino.SetBinding(VisualElement.IsVisibleProperty, new Binding("AppPersonalizzata", converter: new NotBooleanConverter()));

                var imgListinoPersonalizzata = new SvgCachedImage
                {
                    WidthRequest = 15,
                    HeightRequest = 15,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.money.svg"),
                    Transformations = { new TintTransformation { EnableSolidColor = true, HexColor = "#FFFFFF" } },
                };
                imgListinoPersonalizzata.SetBinding(VisualElement.IsVisibleProperty, "Listino");
                var pnlListinoPersonalizzata = new Xamarin.Forms.PancakeView.PancakeView { Content = imgListinoPersonalizzata };
                pnlListinoPersonalizzata.SetBinding(VisualElement.IsVisibleProperty, "AppPersonalizzata");

                // Icons are laid out left to right in the order waiting, registered, then price
                // list. Hidden children take no space in a StackLayout, so visible icons close up.
                // The colour has alpha 0, so the stack background is transparent.
                var iconStack = new StackLayout
                {
                    Spacing = 3,
                    Margin = new Thickness(0, 0, 5, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = new Color(1, 1, 1, 0),
                    Orientation = Xamarin.Forms.StackOrientation.Horizontal,

                    Children =
                    {
                        imgInAttesa,
                        pnlRegistrato,
                        pnlRegistratoPersonalizzata,
                        pnlListino,
                        pnlListinoPersonalizzata
                    }
                };
                // With no row set, the icons share row 0 with the name label.
                Grid.SetColumn(iconStack, 2);
                g.Children.Add(iconStack);

                // A 0.5-high line placed 10 below the top of the auto row, spanning all three
                // columns, with its colour read from the ColoreBarraSeparazione resource.
                var separatore = new BoxView { HeightRequest = 0.5, Margin = new Thickness(0, 10, 0, 0), VerticalOptions = LayoutOptions.Start, BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ColoreBarraSeparazione"] };
                Grid.SetRow(separatore, 2);
                Grid.SetColumnSpan(separatore, 3);
                g.Children.Add(separatore);
                // The bindings set above resolve only when the list assigns this grid its item as
                // BindingContext.
                return g;
            }
        }
    }
}
