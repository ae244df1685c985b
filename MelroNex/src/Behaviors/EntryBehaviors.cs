using System.Linq;
using Xamarin.Forms;

namespace MelroNex.Behaviors
{
    /// <summary>
    /// An entry that takes no digits (a town's name): typed or pasted digits are dropped.
    /// </summary>
    public class NoNumbers : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && e.NewTextValue.Any(char.IsDigit))
                ((Entry)sender).Text = new string(e.NewTextValue.Where(c => !char.IsDigit(c)).ToArray());
        }
    }

    /// <summary>
    /// An entry that takes digits only (a postcode): anything else typed or pasted is dropped.
    /// </summary>
    public class PlainNumericEntryBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !e.NewTextValue.All(char.IsDigit))
                ((Entry)sender).Text = new string(e.NewTextValue.Where(char.IsDigit).ToArray());
        }
    }
}
