/*
 * Maps a stored ticket's state to a display state, splitting confirmed tickets by whether the
 * current time is still before one hour past the trip start.
 */
using System;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    internal static class TicketExtensions
    {
        public static TicketStates GetTicketState(this Ticket ticket, DateTimeOffset now)
        {
            // Example: a 10:00 start keeps a confirmed ticket Confirmed until now reaches 11:00,
            // and from then on it is ConfirmedButOld, because the comparison is strict.
            bool goingOn = now < ticket.DateStart.AddHours(1);

            // Any value outside the four known states throws instead of being mapped.
            switch (ticket.State)
            {
                case TicketState.Unsent:
                    return TicketStates.Unsent;
                case TicketState.CancellationRequested:
                    return TicketStates.CancellationRequested;
                case TicketState.Cancelled:
                    return TicketStates.Cancelled;
                case TicketState.Confirmed:
                    return goingOn ? TicketStates.Confirmed : TicketStates.ConfirmedButOld;
                default:
                    throw new ArgumentException($"Unknown ticket state {ticket.State}");
            }
        }
    }
}
