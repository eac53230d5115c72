using System;
using System.Globalization;
using Xamarin.Forms;

namespace TransportMobileClient.Converters
{
    /// <summary>
    /// The "BoolNot" resource: true gives false, and false or no value gives true.
    /// </summary>
    public class BoolNotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
