using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelroNex.Converters
{
    /// <summary>
    /// A part of a DateTimeOffset as text in the app's language: the week day ("mar"), the day
    /// ("15"), the month ("dic"), the time ("10:30").
    /// </summary>
    public abstract class DateTimeOffsetToStringConverter : IValueConverter
    {
        protected abstract string Formato { get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTimeOffset d ? d.ToString(Formato, CultureInfo.GetCultureInfo(App.LinguaUtilizzata)) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class DateTimeOffsetToWeekDayStringShortConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "ddd";
    }

    public class DateTimeOffsetToDayStringConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "%d";
    }

    public class DateTimeOffsetToMonthStringConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "MMM";
    }

    public class DateTimeOffsetToTimeStringConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "HH:mm";
    }
}
