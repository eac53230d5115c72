/*
 * Searches for a pass for payment on a route; unlike most interactors here, it does not extend
 * IInteractorBase.
 */
using System.Threading.Tasks;

namespace TransportMobileClient.ViewModels.Main
{
    public interface IGetPassForPaymentInteractor
    {
        Task<PassForPaymentSearchResult> Run(int routeId);    
    }
}
