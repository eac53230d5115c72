/*
 * Wraps one stored ticket as a bindable row. Most values are read through from the ticket on each
 * access, and the state is recomputed against the device clock. The update methods change the
 * stored ticket's state and raise notifications for the two state-derived properties.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TransportMobileClient.Annotations;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// Заполнение полей каждой строчки из списка билетов превращается в полноценный мини вьюМодел.
    /// Меняются иконки билетов с течением времени.
    /// </summary>
    public class TicketRow : INotifyPropertyChanged
    {
        private readonly IDeviceTime _deviceTime;

        public Ticket Source { get; }
        public string RouteNumber { get; }

        public DateTimeOffset DateStart => Source.DateStart.ToLocalTime();
        public decimal Price => Source.Price;
        public string RouteName => Source.RouteName;
        public bool IsPass => Source.IsLong;
        /// <summary>
        /// Recomputed on every read, so a confirmed row becomes ConfirmedButOld one hour after
        /// start, but the view sees this only when something re-reads the property.
        /// </summary>
        public TicketStates TicketState => Source.GetTicketState(_deviceTime.Now());
        public bool IsInConfirmedButOldState => TicketState == TicketStates.ConfirmedButOld;

        public TicketRow(Ticket ticket, IDeviceTime deviceTime)
        {
            Source = ticket;
            _deviceTime = deviceTime;
            RouteNumber = ticket.GetRouteNumberOrFullName();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null!)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void UpdateStateToConfirmed()
        {
            // Changes the shared Ticket object itself, so anything else holding the same instance
            // sees the new state.
            Source.State = Storage.TicketState.Confirmed;

            OnPropertyChanged(nameof(TicketState));
            OnPropertyChanged(nameof(IsInConfirmedButOldState));
        }

        public void UpdateStateToCancelled()
        {
            Source.State = Storage.TicketState.Cancelled;

            OnPropertyChanged(nameof(TicketState));
            OnPropertyChanged(nameof(IsInConfirmedButOldState));
        }
    }
}
