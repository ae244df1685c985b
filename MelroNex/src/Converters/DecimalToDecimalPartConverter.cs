/*
 * Gives the two-digit cents of a decimal, led by the culture's decimal separator; a value that is
 * not a decimal gives "".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A price's cents after the decimal separator: 27.50 is ",50" (Italian).
    /// </summary>
    public class DecimalToDecimalPartConverter : IValueConverter
    {
        /// <summary>
        /// The cents are the fraction times 100, cut to an int with no rounding, so 27.50 gives 50
        /// and 27.999 gives 99.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is decimal d ? culture.NumberFormat.NumberDecimalSeparator + ((int)((d - decimal.Truncate(d)) * 100)).ToString("00") : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
