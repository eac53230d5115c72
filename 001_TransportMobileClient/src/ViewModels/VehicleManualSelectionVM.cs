/*
 * Lets the user pick a vehicle by number for a set of same-named routes. Initialize loads the
 * vehicle rows once, keeps that unfiltered list, and shows an info text while loading or when
 * nothing is available. Typing in Filter narrows the shown list from the unfiltered copy. Choosing
 * a row saves the route's region id and opens the main screen with a route state for that vehicle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Prism.Navigation;
using TransportMobileClient.Services.QRCode;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class VehicleManualSelectionVM : ViewModelBase, IInitialize
    {
        private static readonly ILogger Log = Logs.Get<VehicleManualSelectionVM>();

        private readonly SaveSelectedRouteRegionIdIfNew _saveSelectedRouteRegionIdIfNew;
        private readonly GetVehicleNumbersInteractor _getVehicleNumbersInteractor;
        private List<VehicleRowVM> _vehiclesWithoutFilter;

        public VehicleManualSelectionVM(
            CommonServices commonServices,
            SaveSelectedRouteRegionIdIfNew saveSelectedRouteRegionIdIfNew,
            GetVehicleNumbersInteractor getVehicleNumbersInteractor) : base(commonServices)
        {
            _saveSelectedRouteRegionIdIfNew = saveSelectedRouteRegionIdIfNew;
            _getVehicleNumbersInteractor = getVehicleNumbersInteractor;
        }

        /// <summary>
        /// This is async void because IInitialize returns void, so errors are caught and logged
        /// here. If loading fails after the info area was shown, it stays visible with the failure
        /// text.
        /// </summary>
        public async void Initialize(INavigationParameters ps)
        {
            try
            {
                var routes = ps.GetValue<List<Route>>("Route");
                Info = "Загрузка номеров транспортных средств.\n\nПожалуйста, подождите...";
                IsInfoVisible = true;
                _vehiclesWithoutFilter = await _getVehicleNumbersInteractor.ForSameNameRoutes(routes);
                Vehicles = _vehiclesWithoutFilter;
                
                if (Vehicles.Count == 0)
                {
                    Info = "Доступных номеров транспортных средств нет";
                }
                
                // The info area remains only when the list is empty, where it shows the
                // no-vehicles text.
                IsInfoVisible = Vehicles.Count == 0;
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка загрузки номеров ТС");
                Info = "Не удалось загрузить список номеров транспортных средств";
            }
        }

        private bool _isInfoVisible;
        public bool IsInfoVisible
        {
            get => _isInfoVisible;
            private set => SetProperty(ref _isInfoVisible, value);
        }
        
        private string _info;
        public string Info
        {
            get => _info;
            private set => SetProperty(ref _info, value);
        }
        
        private List<VehicleRowVM> _vehicles = new List<VehicleRowVM>();
        public List<VehicleRowVM> Vehicles
        {
            get => _vehicles;
            private set => SetProperty(ref _vehicles, value);
        }
        
        private VehicleRowVM _selectedVehicle;
        public VehicleRowVM SelectedVehicle
        {
            get => _selectedVehicle;
            // Setting null does nothing more; any other value starts navigation at once.
            set
            {
                SetProperty(ref _selectedVehicle, value);
                if (_selectedVehicle is null) return;
                ShowMainWithSelectedRoute();
            }
        }

        private string _filter = string.Empty;
        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value, OnFilterChanged);
        }

        /// <summary>
        /// Filters from the unfiltered list, so each change starts over rather than narrowing the
        /// last result, and before loading finishes it does nothing. Matching is a case-insensitive
        /// substring test, so filter 12 keeps A123 and 012 but not 21.
        /// </summary>
        private void OnFilterChanged()
        {
            if (_vehiclesWithoutFilter is null) return;
            
            Vehicles = Filter.IsNullOrEmpty()
                ? _vehiclesWithoutFilter
                : _vehiclesWithoutFilter
                    .Where(x => x.Number.IndexOf(Filter, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    .ToList();
        }

        /// <summary>
        /// The region id is saved before navigating, and the new route state carries no zone. This
        /// is async void, so failures are only logged through Busy.Run.
        /// </summary>
        private async void ShowMainWithSelectedRoute()
        {
            await Busy.Run(async () =>
                {
                    var route = SelectedVehicle.Route;
                    await _saveSelectedRouteRegionIdIfNew.Run(route.RegionId);
                    var qr = NewRouteQr(route, SelectedVehicle.Number);
                    var state = new RouteState(route, qr, Zone: null);
                    
                    await Navigation.ShowMainWithSelectedRoute(state);
                },
                ex => Log.Error(ex, "Не удалось открыть главный экран"));
        }

        /// <summary>
        /// The QR holds the route's carrier and route ids plus the chosen vehicle number.
        /// </summary>
        private static RouteQr NewRouteQr(Route r, string vehicleId) =>
            new RouteQr(r.CarrierId, r.RouteId, vehicleId);
    }
    
    /// <summary>
    /// A row holding a vehicle number and its route, both set only in the constructor.
    /// </summary>
    public class VehicleRowVM
    {
        public string Number { get; }
        public Route Route { get; }

        public VehicleRowVM(string number, Route route)
        {
            Number = number;
            Route = route;
        }
    }
}
