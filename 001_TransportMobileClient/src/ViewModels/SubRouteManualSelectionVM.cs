/*
 * Drives the sub-route selection screen. It reads the selection type and the chosen pass from the
 * navigation parameters, then loads the sub-routes of the route held by the main view model. It
 * shows one row per sub-route, or a loading, empty or error message. Picking a row navigates to
 * the main screen with that sub-route, the type and the pass. Leaving the screen without a pick
 * adds a null SelectedSubRoute parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NLog;
using Prism.Navigation;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using Route = TransportMobileClient.Storage.Route;

namespace TransportMobileClient.ViewModels
{
    public class SubRouteManualSelectionVM : ViewModelBase, IInitialize, INavigatedAware
    {
        public SubRouteManualSelectionVM(CommonServices commonServices, SqliteRepository rep) : base(commonServices)
        {
            _rep = rep;
        }

        public async void Initialize(INavigationParameters ps)
        {
            // Both values are kept only to be passed on when a sub-route is picked.
            _selectionType = ps.GetValue<SubRouteManualSelectionType>("SelectionType");
            _selectedPass = ps.GetValue<ActivePass>("SelectedPass");
            await Update(async () =>
            {
                await LoadSubRoutes();
            });
        }

        /// <summary>
        /// Same pattern as route loading: on error the message stays visible, and an empty result
        /// shows its own text.
        /// </summary>
        private async Task Update(Func<Task> loadAction)
        {
            try
            {
                Info = @"Загрузка подмаршрутов.

Пожалуйста, подождите...";
                IsInfoVisible = true;
                await loadAction();
                if (SubRoutes.Count == 0)
                    Info = "Доступных подмаршрутов нет";
                IsInfoVisible = SubRoutes.Count == 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка загрузки списка подмаршрутов");
                Info = "Не удалось загрузить список подмаршрутов";
            }
        }

        private async Task LoadSubRoutes()
        {
            // Sub-routes are looked up by the identity of the route held by State.MainVM.
            var routes = await _rep.Routes.GetSubRoutesForManualSelection(State.MainVM.Route.GetIdentity());
            LogFoundSubRoutes(routes);
            SubRoutes = routes.Select(x => new SubRouteRowVM(x)).ToList();
        }

        private static void LogFoundSubRoutes(IEnumerable<Route> subRoutes)
        {
            var sb = new StringBuilder("Найдены подмаршруты для показа:\n");
            // Routes are joined one per line, using their ToString text.
            sb.Append(string.Join("\n", subRoutes));
            // The lambda defers building the final string until debug output is written, though
            // the join above has already run.
            Log.Debug(() => sb.ToString());
        }

        /// <summary>
        /// Сброс выбранного подмаршрута для отмены маршрута, иначе при возврате на предыдущий экран
        /// подмаршрут ещё выбран и будет выбран после перезагрузки главного экрана
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // If the outgoing navigation already carries SelectedSubRoute, it is kept; otherwise
            // an explicit null is added.
            if (parameters.ContainsKey("SelectedSubRoute")) 
                return;
            Log.Debug("OnNavigatedFrom(): set SelectedSubRoute to null for route cancellation on main screen");
            parameters.Add("SelectedSubRoute", null);
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public bool IsInfoVisible {
            get => _isInfoVisible;
            private set => SetProperty(ref _isInfoVisible, value);
        }
        private bool _isInfoVisible;

        public string Info {
            get => _info;
            private set => SetProperty(ref _info, value);
        }
        private string _info;

        public List<SubRouteRowVM> SubRoutes {
            get => _subRoutes;
            private set => SetProperty(ref _subRoutes, value);
        }
        private List<SubRouteRowVM> _subRoutes;

        public SubRouteRowVM SelectedSubRoute
        {
            get => _selectedSubRoute;
            set
            {
                SetProperty(ref _selectedSubRoute, value);
                // Every assignment, not only a change of value, starts navigation with the row's
                // Route.
                ShowMainScreen(value);
            }
        }
        private SubRouteRowVM _selectedSubRoute;

        private async void ShowMainScreen(SubRouteRowVM selectedSubRoute)
        {
            // Busy.Run wraps the navigation, and its second argument logs a failure.
            await Busy
                .Run(() => Navigation.ShowMainWithSelectedSubRoute(_selectionType, _selectedPass, selectedSubRoute.Source),
                    ex => Log.Error(ex, "Не удалось показать главный экран с выбранным подмаршрутом"));
        }

        private static readonly ILogger Log = Logs.Get<SubRouteManualSelectionVM>();
        private readonly SqliteRepository _rep;
        private SubRouteManualSelectionType _selectionType;
        private ActivePass _selectedPass;
    }
}
