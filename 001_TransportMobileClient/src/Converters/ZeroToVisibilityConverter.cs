using System;
using System.Globalization;
using Xamarin.Forms;

namespace TransportMobileClient.Converters
{
    /// <summary>
    /// Visible (true) when the number is zero or missing, e.g. "no commission" for a commission of 0%.
    /// </summary>
    public class ZeroToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IsZero(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal static bool IsZero(object value)
        {
            return value == null || System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) == decimal.Zero;
        }
    }
}
