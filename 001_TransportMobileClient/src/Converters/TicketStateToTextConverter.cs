/*
 * Turns a ticket's TicketStates value into the Russian status line shown in the ticket list; the
 * binding is one-way only.
 */
using System;
using System.Globalization;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;

namespace TransportMobileClient.Converters
{
    /// <summary>
    /// The state line of a ticket in the ticket list.
    /// </summary>
    public class TicketStateToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case TicketStates.Unsent:
                    return "Отправляется";
                // ConfirmedButOld shares the Confirmed text, so only the colour converter tells
                // the two apart.
                case TicketStates.Confirmed:
                case TicketStates.ConfirmedButOld:
                    return "Оплачен";
                case TicketStates.CancellationRequested:
                    return "Запрошен возврат";
                case TicketStates.Cancelled:
                    return "Возврат произведен";
                // Null or any value that is not a known TicketStates gives an empty line, not an
                // exception.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
