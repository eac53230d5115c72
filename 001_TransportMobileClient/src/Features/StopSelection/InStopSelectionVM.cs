/*
 * Lists the entry stops of the route held in State.MainVM and lets the user pick one. Initialize
 * loads the stops through Update, which shows an info message while loading and keeps it visible
 * when the list is empty or loading fails. Picking a row clears the selection and opens the
 * exit-stop screen for that stop. Leaving the screen adds the InStopSelectionCanceled key to the
 * navigation parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Prism.Common;
using Prism.Navigation;
using TransportMobileClient.Storage;
using TransportMobileClient.Storage.Zones;
using TransportMobileClient.Utils;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Features.StopSelection
{
    public class InStopSelectionVM : ViewModelBase, IInitialize, INavigatedAware
    {
        private static readonly ILogger Log = Logs.Get<InStopSelectionVM>();
        private readonly SqliteRepository _rep;

        private bool _isInfoVisible;
        private string? _info;

        private List<InStopRowVM>? _stops;
        private InStopRowVM? _selectedStop;

        public InStopSelectionVM(CommonServices commonServices, SqliteRepository rep) : base(commonServices)
        {
            _rep = rep;
        }

        public async void Initialize(INavigationParameters ps)
        {
            await Update(async () => await LoadStops());
        }

        /// <summary>
        /// Errors from the load are logged and turned into a message, so callers never see them.
        /// After a failure, IsInfoVisible stays true and Stops keeps its previous value.
        /// </summary>
        private async Task Update(Func<Task> loadAction)
        {
            try
            {
                Info = "Загрузка остановок.\n\nПожалуйста, подождите...";
                IsInfoVisible = true;
                await loadAction.Invoke();

                if (Stops.Count == 0)
                {
                    Info = "Доступных остановок нет";
                }

                // Hides the message only when at least one stop was loaded.
                IsInfoVisible = Stops.Count == 0;
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка загрузки списка остановок");
                Info = "Не удалось загрузить список остановок";
            }
        }

        private async Task LoadStops()
        {
            List<Storage.Zones.ZoneStop> stops = await _rep.Routes.GetInStops(State.MainVM.Route.GetIdentity());
            Stops = stops.Select(x => new InStopRowVM(x.Number, x.Name)).ToList();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Adds the key only once, even if several handlers see the same parameters. The value
            // is null because only the key is set.
            if (parameters.ContainsKey("InStopSelectionCanceled"))
            {
                return;
            }

            Log.Debug("OnNavigatedFrom(): set InStopSelectionCanceled for route cancellation on main screen");
            parameters.Add("InStopSelectionCanceled", null);
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public bool IsInfoVisible
        {
            get { return _isInfoVisible; }
            private set { SetProperty(ref _isInfoVisible, value); }
        }

        public string? Info
        {
            get { return _info; }
            private set { SetProperty(ref _info, value); }
        }

        public List<InStopRowVM>? Stops
        {
            get { return _stops; }
            private set { SetProperty(ref _stops, value); }
        }

        public InStopRowVM? SelectedStop
        {
            get { return _selectedStop; }
            set
            {
                SetProperty(ref _selectedStop, value);

                // Returns on the reset below, so the nested set to null ends here.
                if (_selectedStop == null)
                {
                    return;
                }

                // Resets the selection so the same row can be tapped again; value still holds the
                // chosen row for the call that follows.
                SelectedStop = null;
                ShowOutStopSelection(new RouteStop(value.Number, value.Name));
            }
        }

        private async void ShowOutStopSelection(RouteStop inStop)
        {
            await Busy.Run(() => Navigation.ShowOutStopSelection(inStop),
                ex => Log.Error(ex, "Не удалось открыть экран с выбором остановки выхода"));
        }
    }

    public record InStopRowVM(int Number, string Name);
}
