/*
 * Turns auto-replenishment on or off, asynchronously.
 */
using System.Threading.Tasks;

namespace TransportMobileClient.ViewModels
{
    public interface ISetAutoReplenishmentInteractor : IInteractorBase
    {
        Task Run(bool isAutoReplenishmentEnabled);
    }
}
