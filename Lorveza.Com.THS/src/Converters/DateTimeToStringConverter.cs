using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Converters
{
    /// <summary>
    /// Formats a DateTime or DateTimeOffset with the ConverterParameter as format string
    /// (e.g. "yyMMdd"); empty for null.
    /// </summary>
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter?.ToString();
            if (value is DateTimeOffset dateTimeOffset)
                return dateTimeOffset.ToString(format);
            if (value is DateTime dateTime)
                return dateTime.ToString(format);
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
