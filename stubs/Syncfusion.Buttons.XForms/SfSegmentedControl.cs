// Stands in for Syncfusion.XForms.Buttons.SfSegmentedControl: one plain Button per item of ItemsSource; tapping one selects it
// (SelectedIndex, SelectionChanged).
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SelectionIndicatorSettings : BindableObject
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
            nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; set; }
        public object Value { get; set; }
    }

    public class SfSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl), null,
            propertyChanged: (b, o, n) => ((SfSegmentedControl)b).BuildSegments());

        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(
            nameof(DisplayMemberPath), typeof(string), typeof(SfSegmentedControl), null,
            propertyChanged: (b, o, n) => ((SfSegmentedControl)b).BuildSegments());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnSelectedIndexChanged());

        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
            nameof(Color), typeof(Color), typeof(SfSegmentedControl), Color.Default, propertyChanged: Restyle);

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor), typeof(Color), typeof(SfSegmentedControl), Color.Default, propertyChanged: Restyle);

        public static readonly BindableProperty FontColorProperty = BindableProperty.Create(
            nameof(FontColor), typeof(Color), typeof(SfSegmentedControl), Color.Default, propertyChanged: Restyle);

        public static readonly BindableProperty SelectionTextColorProperty = BindableProperty.Create(
            nameof(SelectionTextColor), typeof(Color), typeof(SfSegmentedControl), Color.Default, propertyChanged: Restyle);

        public static readonly BindableProperty SegmentHeightProperty = BindableProperty.Create(
            nameof(SegmentHeight), typeof(double), typeof(SfSegmentedControl), -1d, propertyChanged: Restyle);

        /// <summary>
        /// Only stored: BuildSegments makes a button for every item whatever this count, unlike
        /// Syncfusion, where it sets how many segments fit in view at once.
        /// </summary>
        public static readonly BindableProperty VisibleSegmentsCountProperty = BindableProperty.Create(
            nameof(VisibleSegmentsCount), typeof(int), typeof(SfSegmentedControl), 0);

        public static readonly BindableProperty SelectionIndicatorSettingsProperty = BindableProperty.Create(
            nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfSegmentedControl), null,
            defaultValueCreator: b => new SelectionIndicatorSettings(), propertyChanged: Restyle);

        private readonly StackLayout _segments = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public SfSegmentedControl()
        {
            Content = _segments;
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color FontColor
        {
            get => (Color)GetValue(FontColorProperty);
            set => SetValue(FontColorProperty, value);
        }

        public Color SelectionTextColor
        {
            get => (Color)GetValue(SelectionTextColorProperty);
            set => SetValue(SelectionTextColorProperty, value);
        }

        public double SegmentHeight
        {
            get => (double)GetValue(SegmentHeightProperty);
            set => SetValue(SegmentHeightProperty, value);
        }

        public int VisibleSegmentsCount
        {
            get => (int)GetValue(VisibleSegmentsCountProperty);
            set => SetValue(VisibleSegmentsCountProperty, value);
        }

        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty);
            set => SetValue(SelectionIndicatorSettingsProperty, value);
        }

        private object[] Items => ItemsSource?.Cast<object>().ToArray() ?? new object[0];

        private string TextOf(object item)
        {
            if (item == null || string.IsNullOrEmpty(DisplayMemberPath))
                return item?.ToString();
            return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
        }

        private void BuildSegments()
        {
            _segments.Children.Clear();
            var items = Items;
            for (int i = 0; i < items.Length; i++)
            {
                int index = i;
                var button = new Button { Text = TextOf(items[i]), HorizontalOptions = LayoutOptions.FillAndExpand };
                button.Clicked += (s, e) => SelectedIndex = index;
                _segments.Children.Add(button);
            }
            Restyle(this, null, null);
        }

        private void OnSelectedIndexChanged()
        {
            Restyle(this, null, null);
            var items = Items;
            int index = SelectedIndex;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs
            {
                Index = index,
                Value = index >= 0 && index < items.Length ? items[index] : null
            });
        }

        private static void Restyle(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SfSegmentedControl)bindable;
            for (int i = 0; i < control._segments.Children.Count; i++)
            {
                var button = (Button)control._segments.Children[i];
                bool selected = i == control.SelectedIndex;
                button.TextColor = selected ? control.SelectionTextColor : control.FontColor;
                // The selected segment's whole background takes the indicator color, whereas
                // Syncfusion draws a separate selection indicator on the segment.
                button.BackgroundColor = selected ? control.SelectionIndicatorSettings?.Color ?? Color.Default : control.Color;
                button.BorderColor = control.BorderColor;
                button.HeightRequest = control.SegmentHeight;
            }
        }
    }
}
