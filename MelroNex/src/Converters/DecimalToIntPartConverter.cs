/*
 * Gives the whole part of a decimal as text; any other value gives "".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A price's whole part: 27.50 is "27".
    /// </summary>
    public class DecimalToIntPartConverter : IValueConverter
    {
        /// <summary>
        /// Truncate cuts toward zero with no rounding, so 27.99 gives "27" and -3.5 gives "-3".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is decimal d ? decimal.Truncate(d).ToString("0", culture) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
