using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A colour written as text ("#8B1E3F") to the Color; empty text gives the default colour.
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is string testo && !string.IsNullOrWhiteSpace(testo) ? Color.FromHex(testo) : Color.Default;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is Color colore ? colore.ToHex() : null;
    }
}
