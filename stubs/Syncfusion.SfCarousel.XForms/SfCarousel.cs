// Stands in for Syncfusion.SfCarousel.XForms.SfCarousel: one view per item of ItemsSource, made from
// ItemTemplate, side by side in a row (the text screen prints one line per item).
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    public class SfCarousel : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel), null,
            propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(((SfCarousel)b)._items, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfCarousel), null,
            propertyChanged: (b, o, n) => BindableLayout.SetItemTemplate(((SfCarousel)b)._items, (DataTemplate)n));

        private readonly StackLayout _items = new StackLayout { Orientation = StackOrientation.Horizontal };

        public SfCarousel()
        {
            Content = _items;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }
    }
}
