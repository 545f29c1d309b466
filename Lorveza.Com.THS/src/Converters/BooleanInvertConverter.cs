using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Converters
{
    /// <summary>
    /// Returns the opposite of a bool, both ways.
    /// </summary>
    public class BooleanInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
