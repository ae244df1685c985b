using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A date and time as the time: "09:30", in the app's language.
    /// </summary>
    public class DateTimeOffsetToTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTimeOffset d ? d.ToString("HH:mm", new CultureInfo(App.LinguaUtilizzata)) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
