/*
 * Selects the pass to buy for a given route id.
 */
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels.Main
{
    public interface IPassForBuyingSelector
    {
        Task<Pass> Invoke(int routeId);
    }
}
