/*
 * Loads replenishment groups; the isFirstTime flag tells it whether this is the first load.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public interface ILoadReplenishmentGroupsInteractor : IInteractorBase
    {
        Task<List<ReplenishmentGroup>> Run(bool isFirstTime);
    }
}
