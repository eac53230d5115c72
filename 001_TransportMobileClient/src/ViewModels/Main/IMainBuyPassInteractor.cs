/*
 * Buys a pass for a route state. It takes a confirmation action, an expected start time that may
 * be null, and a region id that defaults to 0.
 */
using System;
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels.Main
{
    public interface IMainBuyPassInteractor : IInteractorBase
    {
        Task Run(
            RouteState routeState,
            Pass passForBuying, 
            TicketVmActionOnConfirmation onConfirmationAction,
            DateTimeOffset? expectedTicketStartDateTime,
            int customRegionId = 0);
    }
}
