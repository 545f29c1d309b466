using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Converters
{
    /// <summary>
    /// Row background of a list: the value is the row item, the parameter the CollectionView or
    /// ListView holding it; even rows white, odd rows tinted.
    /// </summary>
    public class AlternatingListBackColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return AutoIndexNumber.IndexOf(value, parameter) % 2 == 1 ? Color.WhiteSmoke : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
