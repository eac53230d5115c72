using System;
using System.Globalization;
using Xamarin.Forms;

namespace TransportMobileClient.Converters
{
    /// <summary>
    /// Hidden (false) when the number is zero or missing, the opposite of ZeroToVisibilityConverter.
    /// </summary>
    public class ZeroToInvisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !ZeroToVisibilityConverter.IsZero(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
