/*
 * Registers platform-specific font names, colours and control styles in this dictionary; later
 * styles read earlier keys through the indexer, so those keys must be added first.
 */
namespace MelroNex.ThemeResources
{
    using MelroNex.CustomControls;
    using MelroNex.Helpers;
    using FFImageLoading.Forms;
    using ImageSourceConverter = FFImageLoading.Forms.ImageSourceConverter;
    using FFImageLoading.Svg.Forms;
    using Lottie.Forms;
    using Syncfusion.XForms.Border;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Xaml.Internals;

    [XamlFilePath("ThemeResources\\BarbiereTheme.xaml")]
    public partial class BarbiereTheme : ResourceDictionary
    {
        /// <summary>
        /// Each key can be added only once, because adding a duplicate key throws.
        /// </summary>
        private void InitializeComponent()
        {
            Add("MaterialIconsOutlined", new OnPlatform<string>
            {
                Android = "MaterialIconsOutlined-Regular.otf#MaterialIconsOutlined",
                iOS = "MaterialIconsOutlined-Regular"
            });
            Add("TitleFontFamily", new OnPlatform<string>
            {
                Android = "BebasNeue-Regular.ttf#BebasNeue-Regular",
                iOS = "BebasNeue-Regular"
            });
            Add("BodyFontFamily", new OnPlatform<string>
            {
                Android = "Patinio-Neue.ttf#Patinio-Neue",
                iOS = "PatinioNeue"
            });
            Add("HelveticaNeue", new OnPlatform<string>
            {
                Android = "HelveticaNeueMedium.ttf#HelveticaNeue",
                iOS = "HelveticaNeueMedium"
            });
            Add("HelveticaNeueThin", new OnPlatform<string>
            {
                Android = "HelveticaNeueThin.ttf#HelveticaNeue",
                iOS = "HelveticaNeueMedium"
            });

            Add("ColoreBgPagina", new Color(0.019607843831181526D, 0.10196078568696976D, 0.12156862765550613D, 1D));
            Add("ColoreStanghetta", new Color(0.239215686917305D, 0.25882354378700256D, 0.27450981736183167D, 1D));
            Add("ColoreBgNavbar", new Color(0D, 0D, 0D, 1D));
            Add("ColoreIcone", new Color(1D, 1D, 1D, 1D));
            Add("ColoreTesto", new Color(1D, 1D, 1D, 1D));
            Add("ColoreTestiOro", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("ColoreTestoNavbar", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("ColoreVM", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("ColoreTestoPlaceholder", new Color(0.6235294342041016D, 0.6235294342041016D, 0.6235294342041016D, 1D));
            Add("ColoreBarraSeparazione", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("ColoreBordoFrame", new Color(1D, 1D, 1D, 1D));
            Add("ColoreTestoFrame", new Color(1D, 1D, 1D, 1D));
            Add("ColoreBgMarquee", new Color(0.16470588743686676D, 0.20000000298023224D, 0.21960784494876862D, 1D));
            Add("ColoreTestoMarquee", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("ColoreDrawerUc", new Color(0.16470588743686676D, 0.20000000298023224D, 0.21960784494876862D, 1D));
            Add("ColoreTrasparenzaDrawerUc", new Color(1D, 1D, 1D, 1D));
            Add("ColoreBoxArticolo", new Color(1D, 1D, 1D, 1D));
            Add("ColoreTestoStrikethrough", new Color(1D, 1D, 1D, 1D));
            Add("ColoreTestoCalendarioConferma", new Color(0D, 0D, 0D, 1D));
            Add("ColoreIconeConferma", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("ColoreTestoConferma", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("SfCircularProgressBar", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("SfCircularTrackColor", new Color(1D, 1D, 1D, 1D));
            Add("DayHeaderTextColor", new Color(1D, 1D, 1D, 1D));
            Add("HeaderTextColor", new Color(1D, 1D, 1D, 1D));
            Add("CurrentMonthTextColor", new Color(0.239215686917305D, 0.25882354378700256D, 0.27450981736183167D, 1D));
            Add("DayHeaderBackgroundColor", new Color(0.6235294342041016D, 0.6235294342041016D, 0.6235294342041016D, 1D));
            Add("HeaderBackgroundColor", new Color(0.6235294342041016D, 0.6235294342041016D, 0.6235294342041016D, 1D));
            Add("CurrentMonthBackgroundColor", new Color(0.9764705896377563D, 0.9764705896377563D, 0.9764705896377563D, 1D));
            Add("WeekEndBackgroundColor", new Color(0.9764705896377563D, 0.9764705896377563D, 0.9764705896377563D, 1D));
            Add("WeekEndTextColor", Color.Red);
            Add("TodayTextColor", new Color(0D, 0D, 0D, 1D));
            Add("TodaySelectionTextColor", new Color(0D, 0D, 0D, 1D));
            Add("TodaySelectionBackgroundColor", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("SelectedDayTextColor", new Color(0D, 0D, 0D, 1D));
            Add("PreviousMonthBackgroundColor", new Color(0.9764705896377563D, 0.9764705896377563D, 0.9764705896377563D, 1D));
            Add("Nero", new Color(0D, 0D, 0D, 1D));
            Add("Giallo", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("PrimaryColor", new Color(0.7568627595901489D, 0.5843137502670288D, 0.33725491166114807D, 1D));
            Add("GrigioScuro", new Color(0.019607843831181526D, 0.10196078568696976D, 0.12156862765550613D, 1D));
            Add("GrigioMedio", new Color(0.16470588743686676D, 0.20000000298023224D, 0.21960784494876862D, 1D));
            Add("GrigioChiaro", new Color(0.239215686917305D, 0.25882354378700256D, 0.27450981736183167D, 1D));
            Add("GrigioChiarissimo", new Color(0.7372549176216125D, 0.7372549176216125D, 0.7372549176216125D, 1D));
            Add("GrigioBarraRicerca", new Color(0.7058823704719543D, 0.7176470756530762D, 0.7176470756530762D, 1D));
            Add("FrameBackgroundColor_Dark", Color.White);
            Add("FrameBackgroundColor_Light", Color.White);
            Add("PlaceHolderColor", new OnPlatform<string>
            {
                Android = "#3D4246",
                iOS = "#2A3338"
            });

            Add("SfumaturaOld", new Style(typeof(SvgCachedImage))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(1D, 1D, 1D, 0D) },
                    new Setter { Property = CachedImage.SourceProperty, Value = new ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.sfumatura.svg") },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0D, -2D, 0D, 0D) }
                }
            });

            var sfumaturaBrush = new LinearGradientBrush { EndPoint = new Point(0D, 1D) };
            sfumaturaBrush.GradientStops.Add(new GradientStop { Offset = 0.1f, Color = new Color(0D, 0D, 0D, 1D) });
            sfumaturaBrush.GradientStops.Add(new GradientStop { Offset = 1f, Color = new Color(0.019607843831181526D, 0.10196078568696976D, 0.12156862765550613D, 1D) });
            Add("Sfumatura", new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundProperty, Value = sfumaturaBrush }
                }
            });

            Add("lock", new Style(typeof(SvgCachedImage))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 30D },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 30D },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0D, 0D, 0D, 0D) },
                    new Setter { Property = CachedImage.SourceProperty, Value = new ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.lock.svg") }
                }
            });

            Add("DimensioniActivityIndicator", 150d);

            Add("Plus", new Style(typeof(SvgCachedImage))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0D, 0D, 30D, 30D) },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 45D },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 45D },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End }
                }
            });

            Add("BarraDiRicerca", new Style(typeof(SearchBarWithoutBorders))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 40D },
                    new Setter { Property = SearchBar.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = SearchBar.CancelButtonColorProperty, Value = new Color(0.6078431606292725D, 0.615686297416687D, 0.615686297416687D, 1D) },
                    new Setter { Property = SearchBar.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = SearchBar.PlaceholderProperty, Value = ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Cerca" }).ProvideValue(null) },
                    new Setter { Property = SearchBar.PlaceholderColorProperty, Value = new Color(0.6078431606292725D, 0.615686297416687D, 0.615686297416687D, 1D) },
                    new Setter { Property = SearchBar.TextColorProperty, Value = new Color(0.13725490868091583D, 0.16862745583057404D, 0.16862745583057404D, 1D) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = this["GrigioBarraRicerca"] }
                }
            });

            Add("Titolo", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0D, 25D, 0D, 25D) },
                    new Setter { Property = Label.FontFamilyProperty, Value = this["TitleFontFamily"] },
                    new Setter { Property = Label.FontSizeProperty, Value = 35D },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(1D, 1D, 1D, 1D) },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.PaddingProperty, Value = new Thickness(5D) },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black }
                }
            });

            Add("Back", new Style(typeof(SvgCachedImage))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0D, 0D, 0D, 0D) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 30D },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 30D },
                    new Setter { Property = CachedImage.SourceProperty, Value = new ImageSourceConverter().ConvertFromInvariantString("resource://MelroNex.Resources.back.svg") }
                }
            });

            Add("MainButton", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(10D, 0D, 10D, 0D) },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 1D },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = this["Giallo"] },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(25D) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Setter)) }
                }
            });

            Add("BottoneSecondario", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(10D, 0D, 10D, 0D) },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 0.65D },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = this["GrigioMedio"] },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(25D) },
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Setter)) },
                    new Setter { Property = Button.BorderWidthProperty, Value = 1D },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Button.BorderColorProperty, Value = this["Giallo"] }
                }
            });

            Add("BottoneCancella", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(10D, 10D, 10D, 10D) },
                    new Setter { Property = Button.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 0.65D },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Red },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(25D) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Setter)) }
                }
            });

            var frameBackground = new AppThemeBindingExtension
            {
                Dark = this["FrameBackgroundColor_Dark"],
                Light = this["FrameBackgroundColor_Light"]
            };
            var frameBackgroundTarget = new XamlServiceProvider();
            frameBackgroundTarget.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { this }, VisualElement.BackgroundColorProperty));
            Add("FrameAroundEntry", new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = ((IMarkupExtension<BindingBase>)frameBackground).ProvideValue(frameBackgroundTarget) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0D, 0D, 0D, 0D) },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(5D, 0D, 5D, 0D) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 43D },
                    new Setter { Property = Layout.IsClippedToBoundsProperty, Value = true },
                    new Setter { Property = Frame.HasShadowProperty, Value = false }
                }
            });

            Add("StileBorderEntry", new Style(typeof(SfBorder))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0D, 0D, 0D, 0D) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 50D },
                    new Setter { Property = SfBorder.BorderColorProperty, Value = this["ColoreBordoFrame"] },
                    new Setter { Property = SfBorder.BorderWidthProperty, Value = 0.5D }
                }
            });

            Add("FrameBottoneConferma", new Style(typeof(SfBorder))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 70D },
                    new Setter { Property = SfBorder.BackgroundColorProperty, Value = this["PrimaryColor"] },
                    new Setter { Property = SfBorder.BorderColorProperty, Value = this["Nero"] },
                    new Setter { Property = SfBorder.BorderColorProperty, Value = this["PrimaryColor"] },
                    new Setter { Property = SfBorder.BorderWidthProperty, Value = 0.5D }
                }
            });

            Add("StileEntry", new Style(typeof(EntryWithoutBorders))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Entry.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = Entry.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Setter)) },
                    new Setter { Property = Entry.ReturnTypeProperty, Value = ReturnType.Next },
                    new Setter { Property = Entry.TextColorProperty, Value = this["ColoreTesto"] },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 50D },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(5D, 0D, 5D, 0D) },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = this["ColoreTestoPlaceholder"] }
                }
            });

            Add("FrameProssimaPrenotazione", new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0D, 0D, 0D, 0D) },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 15F },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(5D) },
                    new Setter { Property = Layout.IsClippedToBoundsProperty, Value = true },
                    new Setter { Property = Frame.HasShadowProperty, Value = true }
                }
            });

            Add("StandarLabel", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0D, 0D, 0D, 0D) },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Label.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Setter)) },
                    new Setter { Property = Label.TextColorProperty, Value = this["Giallo"] }
                }
            });

            Add("Waiting", new Style(typeof(AnimationView))
            {
                Setters =
                {
                    new Setter { Property = AnimationView.AnimationProperty, Value = "waiting-forbici.json" },
                    new Setter { Property = AnimationView.AutoPlayProperty, Value = true },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 250D },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 250D },
                    new Setter { Property = AnimationView.RepeatModeProperty, Value = RepeatMode.Infinite },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });
        }
    }
}
