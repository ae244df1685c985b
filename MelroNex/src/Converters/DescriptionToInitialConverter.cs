using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A description to its initial, upper case ("cera opaca" gives "C"); empty text gives "".
    /// </summary>
    public class DescriptionToInitialConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is string testo && testo.Trim().Length > 0 ? testo.Trim().Substring(0, 1).ToUpper() : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => null;
    }
}
