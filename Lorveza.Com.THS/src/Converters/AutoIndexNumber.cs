using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Converters
{
    /// <summary>
    /// Running number of a list row as text, from 1: the value is the row item, the parameter
    /// the CollectionView or ListView holding it; empty when the item is not found.
    /// </summary>
    public class AutoIndexNumber : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = IndexOf(value, parameter);
            return index < 0 ? string.Empty : (index + 1).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        // Position of the item in the list's ItemsSource, -1 if absent.
        internal static int IndexOf(object item, object list)
        {
            IEnumerable items = (list as ItemsView)?.ItemsSource ?? (list as ListView)?.ItemsSource;
            if (items == null || item == null)
                return -1;

            int index = 0;
            foreach (var o in items)
            {
                if (Equals(o, item))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
