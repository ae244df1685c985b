/*
 * Builds, in code, the view for one day cell: a 100-wide grid with a coloured dot on top, a
 * description and date below it, and thin white lines on both sides. Every visual value comes from
 * bindings on the day item the cell shows. A tap runs the page view model's SelectDataCommand and
 * passes that item as its parameter.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace MelroNex.Views;

public partial class PrenotaQuando5 : ContentPage
{
    private sealed partial class DayTemplate
    {
        /// <summary>
        /// Returns a new Grid on each call, so cells share no child views.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // The two Auto columns hold only the 0.3-wide separators, which leaves the Star middle
            // column with nearly all of the width. Row 0 sizes to the dot, and row 1 takes the
            // rest for the text.
            var cell = new Grid
            {
                RowSpacing = 0,
                WidthRequest = 100,
                Margin = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The cell's binding context is the day item, so the command is looked up on the
            // nearest ancestor whose context is a PrenotaQuando5ViewModel. A plain path would
            // search the item instead.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectDataCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuando5ViewModel))));
            // "." binds the whole day item, so the command knows which day was tapped.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cell.GestureRecognizers.Add(tapGestureRecognizer);

            var dot = new PancakeView
            {
                WidthRequest = 5,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            // No row is set, so the dot sits in row 0, above the text.
            Grid.SetColumn(dot, 1);
            dot.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
            cell.Children.Add(dot);

            var leftSeparator = new BoxView
            {
                WidthRequest = 0.3,
                Opacity = 0.5,
                Color = Color.White
            };
            // No column is set, so this is column 0, the left edge. It spans both rows to draw a
            // full-height line.
            Grid.SetRowSpan(leftSeparator, 2);
            cell.Children.Add(leftSeparator);

            var textGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            // Row 1 of the middle column, below the dot.
            Grid.SetRow(textGrid, 1);
            Grid.SetColumn(textGrid, 1);

            var descriptionLabel = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            descriptionLabel.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            descriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            descriptionLabel.SetBinding(Label.TextColorProperty, new Binding("ColoreDescrizione"));
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("DescrizioneGiorno"));
            textGrid.Children.Add(descriptionLabel);

            var dateLabel = new Label();
            Grid.SetRow(dateLabel, 1);
            dateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleGiorno"));
            dateLabel.Margin = new Thickness(0, 0, 0, 0);
            dateLabel.HorizontalTextAlignment = TextAlignment.Center;
            dateLabel.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            dateLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            dateLabel.SetBinding(Label.TextColorProperty, new Binding("ColoreDescrizione"));
            // With a date value, "ddd dd/MM" gives the short weekday name in the current culture,
            // then day/month. For 5 March that is the weekday followed by "05/03".
            dateLabel.SetBinding(Label.TextProperty, new Binding("Giorno", stringFormat: "{0:ddd dd/MM}"));
            textGrid.Children.Add(dateLabel);

            cell.Children.Add(textGrid);

            var rightSeparator = new BoxView
            {
                WidthRequest = 0.3,
                Margin = new Thickness(0, 0, 0, 0),
                Opacity = 0.5,
                Color = Color.White
            };
            Grid.SetRowSpan(rightSeparator, 2);
            // Column 2 mirrors the left separator on the right edge.
            Grid.SetColumn(rightSeparator, 2);
            cell.Children.Add(rightSeparator);

            return cell;
        }
    }
}
