/*
 * Adds a bindable item that, once set, scrolls the list to bring that item to the centre with
 * animation.
 */
using Xamarin.Forms;

namespace MelroNex.CustomControls
{
    /// <summary>
    /// A CollectionView that scrolls to the item bound to ScrollToItem.
    /// </summary>
    public class CollectionViewEx : CollectionView
    {
        /// <summary>
        /// This runs only when the value changes to something other than null. Binding the same
        /// item again does not scroll, and clearing it to null leaves the list where it is.
        /// </summary>
        public static readonly BindableProperty ScrollToItemProperty = BindableProperty.Create(nameof(ScrollToItem), typeof(object), typeof(CollectionViewEx), null,
            propertyChanged: (b, o, n) => { if (n != null) ((CollectionViewEx)b).ScrollTo(n, position: ScrollToPosition.Center, animate: true); });

        public object ScrollToItem
        {
            get => GetValue(ScrollToItemProperty);
            set => SetValue(ScrollToItemProperty, value);
        }
    }
}
