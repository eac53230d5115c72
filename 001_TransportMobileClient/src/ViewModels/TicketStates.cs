/*
 * Ticket states 0 to 3 match the TicketState constants, plus ConfirmedButOld, which equals 4.
 */
namespace TransportMobileClient.ViewModels
{
    public enum TicketStates
    {
        Unsent = 0, 
        Confirmed = 1, 
        CancellationRequested = 2, 
        Cancelled = 3, 
	    ConfirmedButOld = 4
    }
}
