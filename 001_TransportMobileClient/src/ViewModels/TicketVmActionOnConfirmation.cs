/*
 * Action after confirmation: None is 0, Back is 1, and ActivePasses is 2.
 */
namespace TransportMobileClient.ViewModels
{
    public enum TicketVmActionOnConfirmation
    {
        None, Back, ActivePasses
    }
}
