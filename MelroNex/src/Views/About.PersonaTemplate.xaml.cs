/*
 * Builds, in code, a vertical view for one persona: an SVG image above a name label and a job
 * label. Each of the three is bound by property path to whatever binding context the returned view
 * receives, and fonts and text colour come from dynamic resources. Every call makes a new view
 * tree.
 */
using MelroNex.ViewModels;

using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class About : ContentPage
    {
        private View LoadPersonaTemplate()
        {
            var layout = new StackLayout
            {
                Margin = new Thickness(0.0, 10.0, 0.0, 10.0)
            };

            var image = new SvgCachedImage
            {
                Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // A path that the binding context lacks leaves the image empty rather than throwing.
            image.SetBinding(CachedImage.SourceProperty, "Image");
            layout.Children.Add(image);

            var nameLabel = new Label
            {
                Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // Dynamic resources follow later changes to the resource dictionaries, and a missing
            // key leaves the default font.
            nameLabel.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            nameLabel.SetDynamicResource(Label.TextColorProperty, "GrigioChiarissimo");
            nameLabel.SetBinding(Label.TextProperty, "Nome");
            layout.Children.Add(nameLabel);

            // Unlike the name label, this one centres its text and keeps 5 units off each side.
            var jobLabel = new Label
            {
                Margin = new Thickness(5.0, 0.0, 5.0, 0.0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            jobLabel.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            jobLabel.SetDynamicResource(Label.TextColorProperty, "GrigioChiarissimo");
            jobLabel.SetBinding(Label.TextProperty, "Lavoro");
            layout.Children.Add(jobLabel);

            return layout;
        }
    }
}
