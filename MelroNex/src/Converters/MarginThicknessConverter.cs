using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A margin written as a number or as "left,top,right,bottom" to a Thickness.
    /// </summary>
    public class MarginThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new ThicknessTypeConverter().ConvertFromInvariantString(System.Convert.ToString(value ?? parameter ?? "0", CultureInfo.InvariantCulture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
