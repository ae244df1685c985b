/*
 * Builds in code the row template for one drawer menu entry: a two-column grid whose bindings
 * resolve against whichever menu item becomes its BindingContext. A tap sends the item to
 * SelectVoceMenuCommand on the nearest ancestor MainPageViewModel. Column 0 stacks two SVG icons
 * whose visibility is bound to IsPersonalizzata, one directly and one through NotBooleanConverter.
 * Column 1 holds the description, and a separator spans both columns. Colours and font come from
 * dynamic resources, so existing rows follow later resource changes.
 */
using MelroNex.Converters;
using MelroNex.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class MainPage : ContentPage
    {
        private sealed partial class VoceMenuTemplate
        {
            /// <summary>
            /// Creates a fresh element tree on each call, so rows share no controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    HeightRequest = 50.0,
                    Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColoreDrawerUc");

                var tapGesture = new TapGestureRecognizer();
                // The item itself has no command, so the relative source walks up the tree to the
                // first ancestor whose BindingContext is a MainPageViewModel.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectVoceMenuCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MainPageViewModel))));
                // The "." path binds the parameter to the item itself, so the command receives the
                // tapped entry.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                grid.GestureRecognizers.Add(tapGesture);

                // With no column set, both icons sit in the same cell of column 0, whose Auto
                // width is the 35 left margin plus the 25 image width.
                var tintedIcon = new SvgCachedImage
                {
                    WidthRequest = 25.0,
                    HeightRequest = 25.0,
                    Margin = new Thickness(35.0, 0.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                // This icon shows for non-personalised entries and is recoloured by
                // IconTintColorEffect with the ColoreIcone resource.
                tintedIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPersonalizzata", converter: new NotBooleanConverter()));
                tintedIcon.SetDynamicResource(IconTintColorEffect.TintColorProperty, "ColoreIcone");
                tintedIcon.SetBinding(CachedImage.SourceProperty, "Icona");
                grid.Children.Add(tintedIcon);

                var customIcon = new SvgCachedImage
                {
                    WidthRequest = 25.0,
                    HeightRequest = 25.0,
                    Margin = new Thickness(35.0, 0.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                customIcon.SetBinding(VisualElement.IsVisibleProperty, "IsPersonalizzata");
                customIcon.SetBinding(CachedImage.SourceProperty, "Icona");
                // Personalised icons skip the theme effect and are instead painted solid white by
                // the FFImageLoading transformation.
                customIcon.Transformations.Add(new TintTransformation
                {
                    EnableSolidColor = true,
                    HexColor = "#FFFFFF"
                });
                grid.Children.Add(customIcon);

                var descriptionLabel = new Label
                {
                    Margin = new Thickness(20.0, 0.0, 0.0, 0.0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                // Column 1 is Star-sized, so the label takes whatever width the icon column
                // leaves.
                Grid.SetColumn(descriptionLabel, 1);
                descriptionLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColoreDrawerUc");
                descriptionLabel.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                descriptionLabel.SetDynamicResource(Label.TextColorProperty, "ColoreTesto");
                descriptionLabel.SetBinding(Label.TextProperty, "Descrizione");
                grid.Children.Add(descriptionLabel);

                var separator = new BoxView
                {
                    HeightRequest = 0.5,
                    Margin = new Thickness(20.0, 0.0, 20.0, 0.0),
                    VerticalOptions = LayoutOptions.End
                };
                // Spanning both columns with End placement draws the 0.5-high line along the
                // bottom of the 50-high row instead of adding a new row.
                Grid.SetColumnSpan(separator, 2);
                // The separator colour comes from each item's LineaColorata, so it can differ per
                // entry.
                separator.SetBinding(BoxView.ColorProperty, "LineaColorata");
                grid.Children.Add(separator);

                return grid;
            }
        }
    }
}
