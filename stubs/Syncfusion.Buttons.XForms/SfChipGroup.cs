// Stands in for Syncfusion.XForms.Buttons.SfChipGroup: one plain Button (a chip) per item of ItemsSource, placed in
// ChipLayout. Tapping a chip runs Command with the item; Choice selects that one item (tapped again, none), Filter adds or
// removes it, in the SelectedItems list (the bound list itself) and SelectedItem; then SelectionChanged. A selected chip
// shows "✓ " before its text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SfChipsType
    {
        Input,
        Choice,
        Filter,
        Action
    }

    public class SfChipGroup : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfChipGroup), null, propertyChanged: (b, o, n) => ((SfChipGroup)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(
            nameof(DisplayMemberPath), typeof(string), typeof(SfChipGroup), null, propertyChanged: Rebuild);

        public static readonly BindableProperty TypeProperty = BindableProperty.Create(
            nameof(Type), typeof(SfChipsType), typeof(SfChipGroup), SfChipsType.Input, propertyChanged: Rebuild);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(SfChipGroup), null);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfChipGroup), null, BindingMode.TwoWay, propertyChanged: Restyle);

        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(
            nameof(SelectedItems), typeof(IList), typeof(SfChipGroup), null, BindingMode.TwoWay, propertyChanged: Restyle);

        public static readonly BindableProperty ChipLayoutProperty = BindableProperty.Create(
            nameof(ChipLayout), typeof(Layout<View>), typeof(SfChipGroup), null, propertyChanged: Rebuild);

        public static readonly BindableProperty ChipBackgroundColorProperty = BindableProperty.Create(
            nameof(ChipBackgroundColor), typeof(Color), typeof(SfChipGroup), Color.Default, propertyChanged: Restyle);

        public static readonly BindableProperty SelectedChipBackgroundColorProperty = BindableProperty.Create(
            nameof(SelectedChipBackgroundColor), typeof(Color), typeof(SfChipGroup), Color.Default, propertyChanged: Restyle);

        public static readonly BindableProperty ChipTextColorProperty = BindableProperty.Create(
            nameof(ChipTextColor), typeof(Color), typeof(SfChipGroup), Color.Default, propertyChanged: Restyle);

        /// <summary>
        /// This is stored but never read, so a selected chip is marked only by the "✓ " text prefix
        /// and SelectedChipBackgroundColor. Syncfusion's SfChipGroup draws its selection indicator
        /// in this color.
        /// </summary>
        public static readonly BindableProperty SelectionIndicatorColorProperty = BindableProperty.Create(
            nameof(SelectionIndicatorColor), typeof(Color), typeof(SfChipGroup), Color.Default);

        public static readonly BindableProperty ChipTextSizeProperty = BindableProperty.Create(
            nameof(ChipTextSize), typeof(double), typeof(SfChipGroup), -1d, propertyChanged: Restyle);

        public static readonly BindableProperty ChipPaddingProperty = BindableProperty.Create(
            nameof(ChipPadding), typeof(Thickness), typeof(SfChipGroup), default(Thickness), propertyChanged: Restyle);

        private readonly List<(Button Chip, object Item)> _chips = new List<(Button, object)>();

        public SfChipGroup()
        {
            Content = new FlexLayout { Wrap = FlexWrap.Wrap };
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public SfChipsType Type { get => (SfChipsType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public Layout<View> ChipLayout { get => (Layout<View>)GetValue(ChipLayoutProperty); set => SetValue(ChipLayoutProperty, value); }
        public Color ChipBackgroundColor { get => (Color)GetValue(ChipBackgroundColorProperty); set => SetValue(ChipBackgroundColorProperty, value); }
        public Color SelectedChipBackgroundColor { get => (Color)GetValue(SelectedChipBackgroundColorProperty); set => SetValue(SelectedChipBackgroundColorProperty, value); }
        public Color ChipTextColor { get => (Color)GetValue(ChipTextColorProperty); set => SetValue(ChipTextColorProperty, value); }
        public Color SelectionIndicatorColor { get => (Color)GetValue(SelectionIndicatorColorProperty); set => SetValue(SelectionIndicatorColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double ChipTextSize { get => (double)GetValue(ChipTextSizeProperty); set => SetValue(ChipTextSizeProperty, value); }
        public Thickness ChipPadding { get => (Thickness)GetValue(ChipPaddingProperty); set => SetValue(ChipPaddingProperty, value); }

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldList) oldList.CollectionChanged -= OnItemsChanged;
            if (newValue is INotifyCollectionChanged newList) newList.CollectionChanged += OnItemsChanged;
            BuildChips();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildChips();

        private static void Rebuild(BindableObject bindable, object oldValue, object newValue) => ((SfChipGroup)bindable).BuildChips();

        private string TextOf(object item)
        {
            if (item == null || string.IsNullOrEmpty(DisplayMemberPath)) return item?.ToString();
            return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
        }

        private void BuildChips()
        {
            var layout = ChipLayout ?? (Layout<View>)Content;
            if (Content != layout) Content = layout;
            layout.Children.Clear();
            _chips.Clear();
            foreach (var item in ItemsSource?.Cast<object>().ToList() ?? new List<object>())
            {
                var chip = new Button();
                chip.Clicked += (s, e) => OnChipTapped(item);
                _chips.Add((chip, item));
                layout.Children.Add(chip);
            }
            Restyle(this, null, null);
        }

        private bool IsSelected(object item) => Type == SfChipsType.Filter || SelectedItems != null
            ? SelectedItems?.Contains(item) == true
            : Equals(SelectedItem, item) && item != null;

        private void OnChipTapped(object item)
        {
            if (Type == SfChipsType.Choice || Type == SfChipsType.Filter)
            {
                bool wasSelected = IsSelected(item);
                var list = SelectedItems;
                if (list == null && Type == SfChipsType.Filter) SelectedItems = list = new List<object>();
                if (Type == SfChipsType.Choice) list?.Clear();
                if (wasSelected) list?.Remove(item);
                else list?.Add(item);
                SelectedItem = wasSelected ? null : item;
                Restyle(this, null, null);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = _chips.FindIndex(c => Equals(c.Item, item)), Value = item });
                Restyle(this, null, null);
            }
            var command = Command;
            if (command != null && command.CanExecute(item)) command.Execute(item);
        }

        private static void Restyle(BindableObject bindable, object oldValue, object newValue)
        {
            var group = (SfChipGroup)bindable;
            foreach (var (chip, item) in group._chips)
            {
                bool selected = group.IsSelected(item);
                chip.Text = (selected ? "✓ " : "") + group.TextOf(item);
                chip.BackgroundColor = selected ? group.SelectedChipBackgroundColor : group.ChipBackgroundColor;
                chip.TextColor = group.ChipTextColor;
                chip.Padding = group.ChipPadding;
                if (group.ChipTextSize > 0) chip.FontSize = group.ChipTextSize;
            }
        }
    }
}
