/*
 * Drives the manual route selection screen. On initialization it loads the region list and the
 * region to preselect, then that region's routes from the local SQLite repository, grouped into
 * one row per route name. Changing the region, directly or through the region dialog, reloads the
 * routes through the same Update wrapper. Update shows a loading message, then either hides it or
 * replaces it with an empty-list or error text. Tapping a row opens the vehicle number screen with
 * every route that shares the row's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Prism.Navigation;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class RouteManualSelectionVM : ViewModelBase, IInitialize
    {
        public RouteManualSelectionVM(
            CommonServices commonServices,
            SqliteRepository rep,
            LoadRegionsInteractor loadRegionsInteractor)
            : base(commonServices)
        {
            _rep = rep;
            _loadRegionsInteractor = loadRegionsInteractor;
        }

        /// <summary>
        /// Prism calls this with navigation parameters that are not read; because the method is
        /// async void, load failures are handled only by the catch in Update.
        /// </summary>
        public async void Initialize(INavigationParameters ps)
        {
            await Update(async () =>
            {
                await LoadRegions();
                await LoadRoutes();
            });
        }

        private async Task Update(Func<Task> loadAction)
        {
            try
            {
                Info = @"Загрузка маршрутов.

Пожалуйста, подождите...";
                IsInfoVisible = true;
                await loadAction();
                if (Routes.Count == 0)
                    Info = "Доступных маршрутов нет";
                IsInfoVisible = Routes.Count == 0;
            }
            catch (Exception ex)
            {
                // The info flag was set to true before loading and is not reset here, so the error
                // text takes the place of the loading text.
                Log.Error(ex, "Ошибка загрузки списка маршрутов");
                Info = "Не удалось загрузить список маршрутов";
            }
        }

        private async Task LoadRegions()
        {
            (var list, var first) = await _loadRegionsInteractor.Run();
            Regions = list;
            // Assigning the region also runs OnSelectedRegionChanged when the value differs from
            // the current one, which starts its own route load besides the one in Initialize.
            SelectedRegion = first;
        }

        private async Task LoadRoutes()
        {
            // With no region selected, the query gets region id 0.
            var routes = await _rep.Routes.GetRoutesForManualSelection(SelectedRegion?.Id ?? 0);
            // GroupBy keeps the order in which names first appear, so routes named A, B, A become
            // two rows: A with both routes, and B with one.
            Routes = routes
                .GroupBy(x => x.Name)
                .Select(x => new RouteRowVM(x.ToList())) // Так группируем, чтобы маршруты с одинаковым именем шли друг за другом
                .ToList();
        }

        public bool IsInfoVisible
        {
            get => _isInfoVisible;
            private set => SetProperty(ref _isInfoVisible, value);
        }
        private bool _isInfoVisible;

        public List<RegionVM> Regions
        {
            get => _regions;
            private set => SetProperty(ref _regions, value);
        }
        private List<RegionVM> _regions;

        public RegionVM SelectedRegion
        {
            get => _selectedRegion;
            set => SetProperty(ref _selectedRegion, value, OnSelectedRegionChanged);
        }
        private RegionVM _selectedRegion;

        private async void OnSelectedRegionChanged()
        {
            await Update(LoadRoutes);
        }

        public string Info
        {
            get => _info;
            private set => SetProperty(ref _info, value);
        }
        private string _info;

        public List<RouteRowVM> Routes
        {
            get => _routes;
            private set => SetProperty(ref _routes, value);
        }
        private List<RouteRowVM> _routes;

        public RouteRowVM SelectedRoute
        {
            get => _selectedRoute;
            set
            {
                // After a tapped row is stored, the setter assigns null. That re-enters the
                // setter, stores null and stops at the null check. The list is left with no
                // selected row, so the same row can be tapped again, and navigation uses the
                // captured value.
                SetProperty(ref _selectedRoute, value);
                if (_selectedRoute != null)
                {
                    SelectedRoute = null;
                    ShowVehicleNumberSelection(value);
                }
            }
        }
        private RouteRowVM _selectedRoute;

        private async void ShowVehicleNumberSelection(RouteRowVM route)
        {
            await Busy
                .Run(() => Navigation.ShowVehicleNumberSelection(route.SameNameRoutes),
                    ex => Log.Error(ex, "Не удалось открыть экран с выбором номера транспорта"));
        }

        public ICommand ChooseRegionCmd => new DelegateCommandAsync(ChooseRegion);
        private async Task ChooseRegion()
        {
            // Passing true lets the user close the dialog without a choice; null means the user
            // cancelled, and the selection is kept.
            var region = await Dialogs.ShowRegionSelection(Regions, true);
            if (region != null) SelectedRegion = region;
        }

        private static readonly ILogger Log = Logs.Get<RouteManualSelectionVM>();
        private readonly SqliteRepository _rep;
        private readonly LoadRegionsInteractor _loadRegionsInteractor;
    }
}
