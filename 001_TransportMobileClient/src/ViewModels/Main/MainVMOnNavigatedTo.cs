/*
 * Handles the main page's return from other pages by reading the navigation parameters those pages
 * send back. Handlers run in a fixed order. The first one that finds its parameter acts on the
 * route view model and stops the chain. AfterOther claims any navigation that reaches it and
 * refreshes the whole page through the updateAll delegate. Any exception is logged and swallowed.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Prism.Navigation;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main
{
    /// <summary>
    /// MainVM.OnNavigatedTo()
    /// </summary>
    public class MainVMOnNavigatedTo
    {
        private static readonly ILogger Log = Logs.Get<MainVMOnNavigatedTo>();

        private readonly MainRouteVM _routeVM;
        private readonly Func<Task> _updateAll;
        /// <summary>
        /// Order matters: AfterOther must stay last. It returns true for any parameters, so every
        /// handler placed after it would never run.
        /// </summary>
        private readonly Func<INavigationParameters, Task<bool>>[] _handlers;

        public MainVMOnNavigatedTo(MainRouteVM routeVm, Func<Task> updateAll)
        {
            _routeVM = routeVm;
            _updateAll = updateAll;

            _handlers = new Func<INavigationParameters, Task<bool>>[]
            {
                AfterActivePassSelection,
                AfterSubRouteSelection,
                AfterPayTypeSelection,
                AfterZoneSelection,
                AfterVrnSelection,
                AfterOther
            };
        }

        public async Task Invoke(INavigationParameters parameters)
        {
            try
            {
                foreach (var handler in _handlers)
                {
                    // Handlers are awaited one at a time. Each returns true once it has acted, and
                    // that ends the loop.
                    var handled = await handler(parameters);
                    
                    if (handled)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged here because the caller, MainVM.OnNavigatedTo, is async
                // void and does not catch them.
                Log.Error(e, "Ошибка обработки события OnNavigatedTo");
            }
        }

        private async Task<bool> AfterActivePassSelection(INavigationParameters parameters)
        {
            // TryGetValue is false when the key is absent, so this handler claims only navigations
            // that carry a selected active pass.
            if (!parameters.TryGetValue("SelectedActivePass", out ActivePass selectedActivePass))
            {
                return false;
            }
            
            Log.Debug($"After active pass selection: selectedActivePass={selectedActivePass}");
            
            await _routeVM.SelectSubRouteIfNeededOrPay(selectedActivePass);
            
            return true;
        }

        private async Task<bool> AfterSubRouteSelection(INavigationParameters parameters)
        {
            if (!parameters.TryGetValue("SelectedSubRoute", out Route selectedRoute))
            {
                return false;
            }
            
            // The key being present with a null value is treated as a cancelled sub-route choice
            // and goes to Cancel.
            if (selectedRoute == null)
            {
                Log.Debug("After sub route selection canceled");
                await _routeVM.Cancel();
            }
            else
            {
                var selectionType = parameters.GetValue<SubRouteManualSelectionType>("SelectionType");
                var selectedPass = parameters.GetValue<ActivePass>("SelectedPass");
                
                Log.Debug($"After sub route selection: selectionType={selectionType} subRoute={selectedRoute} selectedPass={selectedPass}");
                
                await _routeVM.OnSubRouteSelected(selectionType, selectedPass, selectedRoute);
            }
            
            return true;
        }

        private async Task<bool> AfterPayTypeSelection(INavigationParameters parameters)
        {
            if (!parameters.TryGetValue("PayTypeSelectionPageParams.SelectedActivePass", out ActivePass selectedActivePass))
            {
                return false;
            }

            Log.Debug($"After pay type selection: selectedActivePass={selectedActivePass}");
            
            // A null selected pass calls Pay(null) directly. A chosen pass takes the same
            // sub-route-or-pay path as AfterActivePassSelection.
            if (selectedActivePass == null)
            {
                await _routeVM.Pay(null);
            }
            else
            {
                await _routeVM.SelectSubRouteIfNeededOrPay(selectedActivePass);
            }
            
            return true;
        }

        private async Task<bool> AfterZoneSelection(INavigationParameters parameters)
        {
            // Only the presence of the key matters, not its value. Cancellation is checked first,
            // so when both keys are present the zone result is ignored.
            if (parameters.ContainsKey("InStopSelectionCanceled"))
            {
                Log.Debug("After in stop selection canceled");
                await _routeVM.Cancel();
                return true;
            }
            
            if (parameters.TryGetValue("OutStopSelectionPageParams.Result", out RouteZone zone))
            {
                Log.Debug($"After in and out stop selection: {zone}");
                await _routeVM.OnZoneSelected(zone);
                return true;
            }

            return false;
        }

        private async Task<bool> AfterVrnSelection(INavigationParameters parameters)
        {
            // Returning with a RouteState hands the whole state to SetRouteState.
            if (!parameters.TryGetValue("RouteState", out RouteState routeState))
            {
                return false;
            }
            
            Log.Debug("After vrn selection");
            
            await _routeVM.SetRouteState(routeState);
            
            return true;
        }

        /// <summary>
        /// Fallback for every navigation without a recognized result, including navigations with no
        /// parameters at all.
        /// </summary>
        private async Task<bool> AfterOther(INavigationParameters parameters)
        {
            Log.Debug("After other: updating all MainVM");
            await _updateAll();
            return true;
        }
    }
}
