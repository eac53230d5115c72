/*
 * Maps a ticket's TicketStates value to one of five colour properties, one per state, which the
 * XAML that declares the converter fills in; the binding is one-way only.
 */
using System;
using System.Globalization;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;

namespace TransportMobileClient.Converters
{
    /// <summary>
    /// Gives the colour set for the ticket's state; the pages set one colour per state.
    /// </summary>
    public class TicketStateToColorConverter : IValueConverter
    {
        public Color Unsent { get; set; }

        public Color Confirmed { get; set; }

        public Color CancellationRequested { get; set; }

        public Color Cancelled { get; set; }

        public Color ConfirmedButOld { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cases are constant patterns on object, so they match only a boxed TicketStates;
            // a plain int with the same number falls to the default.
            switch (value)
            {
                case TicketStates.Unsent:
                    return Unsent;
                case TicketStates.Confirmed:
                    return Confirmed;
                case TicketStates.CancellationRequested:
                    return CancellationRequested;
                case TicketStates.Cancelled:
                    return Cancelled;
                case TicketStates.ConfirmedButOld:
                    return ConfirmedButOld;
                // Null, any other type or an undefined state number gives Color.Default, so the
                // view keeps its default colour.
                default:
                    return Color.Default;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
