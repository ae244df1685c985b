/*
 * Shows the confirmation page for a periodic booking, whose step indicator is a bindable layout
 * named Steps with an item template built in code. For each Step item, StepTemplate builds a small
 * grid: a thin bar bound to the step's Opacity and Colore, over a caption bound to Descrizione.
 * The caption's font and colour are looked up by key through FindResource when the item is built.
 * The hardware back button is handled by the page's view model.
 */
using System.Collections.Generic;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelroNex.Models;
using MelroNex.ViewModels;

namespace MelroNex.Views
{
	public partial class PrenotazionePeriodicaConferma : ContentPage
	{
        public PrenotazionePeriodicaConferma()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because Steps is created while the XAML loads;
            // LoadDataTemplate then runs once per item in the Steps layout.
            BindableLayout.SetItemTemplate(Steps, new DataTemplate(new StepTemplate().LoadDataTemplate));
        }

        protected override bool OnBackButtonPressed()
        {
            // As on the other pages of the booking, the view model's GoBack leaves the page.
            (BindingContext as PrenotazionePeriodicaConfermaViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not also pop the
            // page.
            return true;
        }

        private sealed partial class StepTemplate
        {
            /// <summary>The elements around the template whose resources come first; none here.</summary>
            private object[] parentValues;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 100,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star row takes whatever height the fixed 100-wide cell has left after the
                // bar.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var bar = new BoxView
                {
                    HeightRequest = 2
                };
                Grid.SetRow(bar, 0);
                bar.SetBinding(VisualElement.OpacityProperty, nameof(Step.Opacity));
                bar.SetBinding(BoxView.ColorProperty, nameof(Step.Colore));
                grid.Children.Add(bar);

                var caption = new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(caption, 1);
                // A missing key throws KeyNotFoundException here, while the layout builds the
                // item.
                caption.FontFamily = (OnPlatform<string>)FindResource("HelveticaNeue");
                caption.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                caption.LineBreakMode = LineBreakMode.TailTruncation;
                // Long descriptions wrap to at most two lines, then end in an ellipsis.
                caption.MaxLines = 2;
                caption.TextColor = (Color)FindResource("Giallo");
                caption.SetBinding(Label.TextProperty, nameof(Step.Descrizione));
                grid.Children.Add(caption);

                return grid;
            }

            private object FindResource(string key)
            {
                // While parentValues is null, the search goes straight to the application's
                // resources.
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The first element holding the key wins, so earlier entries override
                        // later ones.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
