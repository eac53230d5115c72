using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace TransportMobileClient.Converters
{
    /// <summary>
    /// The "EmptyCollectionToVisibility" resource: visible (true) when the collection is missing or
    /// has no items.
    /// </summary>
    public class EmptyCollectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is IEnumerable items && items.GetEnumerator().MoveNext());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
