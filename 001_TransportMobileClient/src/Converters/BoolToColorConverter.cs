using System;
using System.Globalization;
using Xamarin.Forms;

namespace TransportMobileClient.Converters
{
    /// <summary>
    /// Gives True for a true value and False for anything else, e.g. the border colour of a field
    /// that turns to the accent colour once its input is valid.
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        public Color True { get; set; }

        public Color False { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? True : False;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
