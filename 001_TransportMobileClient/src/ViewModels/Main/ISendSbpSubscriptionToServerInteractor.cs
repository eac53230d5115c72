/*
 * Sends the SBP subscription flag for a route carrier and returns a bool result.
 */
using System.Threading.Tasks;

namespace TransportMobileClient.ViewModels.Main
{
    public interface ISendSbpSubscriptionToServerInteractor : IInteractorBase
    {
        Task<bool> Invoke(bool isSbpSubscriptionEnabled, int routeCarrierId);
    }
}
