/*
 * Turns a number, or text that holds one, into true when it is above zero; null gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Converters
{
    /// <summary>
    /// True for a number above zero; usable in XAML as {c:MoreThanZeroToBoolConverter}.
    /// </summary>
    public class MoreThanZeroToBoolConverter : IValueConverter, IMarkupExtension
    {
        /// <summary>
        /// Any convertible value works: int 3 gives true, the text "0.5" is read in invariant
        /// culture and gives true, and 0 gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value != null && System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) > 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        /// <summary>
        /// As a markup extension it returns itself, so XAML can use it with no resource entry.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
