/*
 * Builds, in code, the view for one workstation entry: a horizontally scrolling grid with a small
 * colored dot on top, up to three centered text lines beneath it, and thin white separators on
 * both sides. Every displayed value comes from a binding to a property name on the inherited
 * binding context. Tapping the grid runs a command found on an ancestor page view model and passes
 * it that same context. Each call creates a new, independent view tree and keeps no state between
 * calls.
 */
using MelroNex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ContentPage = Xamarin.Forms.ContentPage;
using PancakeView = Xamarin.Forms.PancakeView.PancakeView;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaQuando : ContentPage
    {
        private static View LoadPostazioneView()
        {
            var scroll = new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal
            };

            // The outer Auto columns size to the 0.3-wide separators, so the Star middle column
            // takes the rest of the width for the dot and the texts; row 0 holds the dot and row 1
            // the texts.
            var grid = new Grid
            {
                RowSpacing = 0,
                WidthRequest = 100,
                HeightRequest = 0,
                Margin = new Thickness(0, 15, 0, 15),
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

            var tap = new TapGestureRecognizer();
            // The command lives on the page view model, not on the item, so the binding climbs to
            // the nearest ancestor whose context is a PrenotaQuando5ViewModel; without such an
            // ancestor the tap does nothing.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectPostazioneCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuando5ViewModel))));
            // The path "." binds to the binding context itself, so the command receives the whole
            // bound item rather than one of its properties.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            // The corner radius of 2.5 is half the 5-unit side, which makes the dot render as a
            // circle.
            var sfera = new PancakeView
            {
                WidthRequest = 5,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            // No row is set, so the dot stays in row 0 above the texts.
            Grid.SetColumn(sfera, 1);
            sfera.SetBinding(VisualElement.BackgroundColorProperty, "ColoreSfera");
            grid.Children.Add(sfera);

            var separatoreSinistro = new BoxView
            {
                WidthRequest = 0.3,
                Opacity = 0.5,
                Color = Color.White
            };
            // With no column set, this separator sits in column 0, and spanning both rows runs it
            // the full height of the grid.
            Grid.SetRowSpan(separatoreSinistro, 2);
            grid.Children.Add(separatoreSinistro);

            var testi = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(testi, 1);
            Grid.SetColumn(testi, 1);

            // The font lookup needs Application.Current and a "HelveticaNeue" entry holding a
            // string in its resources when this method runs; otherwise the indexer or the cast
            // throws.
            var descrizione = new Label
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            descrizione.SetBinding(Label.TextColorProperty, "ColoreDescrizione");
            descrizione.SetBinding(Label.TextProperty, "Descrizione");
            testi.Children.Add(descrizione);

            var descrizioneGiorno = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"]
            };
            descrizioneGiorno.SetBinding(Label.TextColorProperty, "ColoreDescrizione");
            descrizioneGiorno.SetBinding(Label.TextProperty, "DescrizioneGiorno");
            testi.Children.Add(descrizioneGiorno);

            var giorno = new Label
            {
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"]
            };
            // The day line shows only while IsVisibleGiorno is true; the other two lines are
            // always laid out.
            giorno.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGiorno");
            giorno.SetBinding(Label.TextColorProperty, "ColoreDescrizione");
            // The format gives the abbreviated weekday name, then a two-digit day and month
            // separated by a slash, with the names taken from the current culture.
            giorno.SetBinding(Label.TextProperty, "Giorno", stringFormat: "{0:ddd dd/MM}");
            testi.Children.Add(giorno);

            grid.Children.Add(testi);

            var separatoreDestro = new BoxView
            {
                WidthRequest = 0.3,
                Margin = new Thickness(0),
                Opacity = 0.5,
                Color = Color.White
            };
            Grid.SetRowSpan(separatoreDestro, 2);
            // Column 2 places this separator on the right edge, mirroring the left one.
            Grid.SetColumn(separatoreDestro, 2);
            grid.Children.Add(separatoreDestro);

            // The grid is the scroll view's only content, and the scroll view is the root returned
            // to the caller.
            scroll.Content = grid;
            return scroll;
        }
    }
}
