/*
 * Base for the view models. It stores the shared CommonServices and exposes its navigation,
 * dialogs, events, device time and view-model state as protected shortcuts, plus one BusyVM per
 * view model.
 */
using System.Threading.Tasks;
using Prism.Mvvm;
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public abstract class ViewModelBase : BindableBase
    {
        private readonly CommonServices _commonServices;

        protected INavigationService Navigation => _commonServices.Navigation;
        protected IAppDialogService Dialogs => _commonServices.Dialogs;
        protected IEvents Events => _commonServices.Events;
        protected IDeviceTime DeviceTime => _commonServices.DeviceTime;
        protected ViewModelState State => _commonServices.ViewModelState;

        public BusyVM Busy { get; protected set; } = new BusyVM();

        protected ViewModelBase(CommonServices commonServices)
        {
            _commonServices = commonServices;
        }
        
        /// <summary>
        /// Reads and writes Busy.Yes, on the same BusyVM instance that ShowBusy and HideBusy call.
        /// </summary>
        protected bool IsBusy
        {
            get => Busy.Yes;
            set => Busy.Yes = value;
        }

        protected Task ShowBusy(string text) => Busy.Show(text);
        protected Task HideBusy() => Busy.Hide();
    }
}
