using System;
using System.Globalization;
using Xamarin.Forms;

namespace TransportMobileClient.Converters
{
    /// <summary>
    /// The "PhoneToPhoneWithSpaces" resource: a stored number such as "+79123456789" is shown as
    /// "+7 912 345 67 89"; any other text is shown as it is.
    /// </summary>
    public class PhoneToPhoneWithSpacesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string phone) || phone.Length != 12 || !phone.StartsWith("+7"))
                return value;

            return $"{phone.Substring(0, 2)} {phone.Substring(2, 3)} {phone.Substring(5, 3)} {phone.Substring(8, 2)} {phone.Substring(10, 2)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
