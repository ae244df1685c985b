using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A date and time as the day of the month: "15", in the app's language.
    /// </summary>
    public class DateTimeOffsetToDayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTimeOffset d ? d.ToString("dd", new CultureInfo(App.LinguaUtilizzata)) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
