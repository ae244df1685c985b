/*
 * Shows a decimal price as text with two decimals and a euro sign; any other value shows as empty
 * text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A price in euro: 27.5 is "27,50 €".
    /// </summary>
    public class DecimalToCurrencyConverter : IValueConverter
    {
        /// <summary>
        /// The decimal separator comes from the binding's culture: 27.5 is "27,50 €" in Italian and
        /// "27.50 €" in invariant culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is decimal d ? d.ToString("0.00", culture) + " €" : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
