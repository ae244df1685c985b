/*
 * Builds in code the view for one credits entry: a one-row grid split 60/40, with the bound item's
 * Name on the left and its Object on the right. Both labels take their font and colour from
 * application resources, so those keys must exist and hold a string and a Color.
 */
using MelroNex.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class About : ContentPage
    {
        private sealed partial class CreditsTemplate
        {
            /// <summary>
            /// Returns a new grid on each call. Its labels show nothing until the grid gets a
            /// binding context with these properties.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 5, 0, 0),
                };
                // Star widths 6 and 4 split the width, so a 300-unit grid gives the name 180 and
                // the object 120.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                // The single auto row takes the height of the taller label.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var nameLabel = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)Application.Current.Resources["GrigioChiarissimo"],
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(Credits.Name));
                grid.Children.Add(nameLabel);

                var objectLabel = new Label
                {
                    Margin = new Thickness(10, 0, 2, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)Application.Current.Resources["GrigioChiarissimo"],
                };
                // Without this, both labels would share the default column 0 and overlap. Its left
                // margin of 10 keeps its text clear of the name.
                Grid.SetColumn(objectLabel, 1);
                objectLabel.SetBinding(Label.TextProperty, nameof(Credits.Object));
                grid.Children.Add(objectLabel);

                return grid;
            }
        }
    }
}
