/*
 * Builds, in code, the view for one station item: a horizontal ScrollView wrapping a grid with a
 * small round dot above a one-line description. Colors and text bind to the item's ColoreSfera,
 * ColoreDescrizione and Descrizione. A tap anywhere on the grid sends the item to
 * SelectPostazioneCommand on the enclosing PrenotaQuando5ViewModel.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class PrenotaQuando5: ContentPage
    {
        /// <summary>
        /// Each call builds a new, unshared view tree, and all bindings resolve against whatever
        /// item becomes its BindingContext.
        /// </summary>
        object LoadDataTemplate() {
            // Only the middle Star column gets children, so the empty Auto columns on either side
            // collapse and the centered content takes the full width.
            var grid = new Grid {
                RowSpacing = 0,
                WidthRequest = 100,
                HeightRequest = 0,
                Margin = new Thickness(20, 15),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var tap = new TapGestureRecognizer();
            // The template's own context is the item, so the command is found by walking up to the
            // first ancestor whose BindingContext is a PrenotaQuando5ViewModel.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectPostazioneCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuando5ViewModel))));
            // Binding "." passes the item itself as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            // A corner radius of 2.5, half of the 5-unit size, makes the dot a circle.
            var dot = new PancakeView {
                WidthRequest = 5,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            dot.SetBinding(VisualElement.BackgroundColorProperty, "ColoreSfera");
            Grid.SetColumn(dot, 1);
            grid.Children.Add(dot);

            var textStack = new StackLayout {
                Spacing = 0,
                Margin = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(textStack, 1);
            Grid.SetColumn(textStack, 1);

            object fontFamily;
            // Page resources are checked before application resources. If neither defines the key,
            // fontFamily stays null and the label keeps the default font.
            if (!Resources.TryGetValue("HelveticaNeue", out fontFamily) && Application.Current != null)
                Application.Current.Resources.TryGetValue("HelveticaNeue", out fontFamily);

            var label = new Label {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)fontFamily,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            label.SetBinding(Label.TextColorProperty, "ColoreDescrizione");
            label.SetBinding(Label.TextProperty, "Descrizione");
            textStack.Children.Add(label);
            grid.Children.Add(textStack);

            return new ScrollView {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                Content = grid
            };
        }
    }
}
