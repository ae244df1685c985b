using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Converters
{
    /// <summary>
    /// The opposite of a bool; usable in XAML as {c:NotBooleanConverter}.
    /// </summary>
    public class NotBooleanConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
