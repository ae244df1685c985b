using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A date and time as the weekday, short: "lun", in the app's language.
    /// </summary>
    public class DateTimeOffsetToWeekDayStringShortConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTimeOffset d ? d.ToString("ddd", new CultureInfo(App.LinguaUtilizzata)) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
