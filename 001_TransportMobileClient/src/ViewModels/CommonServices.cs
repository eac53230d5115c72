/*
 * Bundles navigation, dialogs, events, device time and the shared view model state into one
 * object, so view models such as the deposit and error screens take a single constructor argument
 * and pass it to their base.
 */
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class CommonServices
    {
        public INavigationService Navigation { get; }
        public IEvents Events { get; }
        public IDeviceTime DeviceTime { get; }
        public ViewModelState ViewModelState { get; }
        public IAppDialogService Dialogs { get; }

        public CommonServices(
            INavigationService navigation,
            IAppDialogService dialogs,
            IEvents events,
            IDeviceTime deviceTime,
            ViewModelState viewModelState)
        {
            Navigation = navigation;
            Dialogs = dialogs;
            Events = events;
            DeviceTime = deviceTime;
            ViewModelState = viewModelState;
        }
    }
}
