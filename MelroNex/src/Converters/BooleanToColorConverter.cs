using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A chosen item's text in the theme's gold (Giallo), the others in white.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool b && b ? (Color)Application.Current.Resources["Giallo"] : Color.White;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
