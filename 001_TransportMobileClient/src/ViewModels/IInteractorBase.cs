/*
 * Provides a busy view model to interactors; several interactors here extend this interface.
 */
namespace TransportMobileClient.ViewModels
{
    public interface IInteractorBase
    {
        void SetBusyVM(IBusyVM busy);
    }
}
