/*
 * A one-way binding converter that turns a flag into an opacity and never turns an opacity back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TransportMobileClient.Converters
{
    /// <summary>
    /// The "BoolNotToOpacity" resource: true makes the view transparent (0), false opaque (1).
    /// </summary>
    public class BoolNotToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a boxed true, such as null or the string "True", gives 1.0, so a
            // missing value leaves the view fully visible.
            return value is bool flag && flag ? 0.0 : 1.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A binding that writes the opacity back to its source throws here.
            throw new NotSupportedException();
        }
    }
}
