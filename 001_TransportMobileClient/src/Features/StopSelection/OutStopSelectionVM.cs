/*
 * Lists the stops where a trip can end, starting from the boarding stop passed in navigation, on
 * the route held by State.MainVM. Initialize reads that stop and loads the rows inside Update,
 * which manages the status text. Choosing any row other than the boarding one builds a RouteZone
 * and opens the main screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Prism.Navigation;
using TransportMobileClient.Storage;
using TransportMobileClient.ViewModels;
using static TransportMobileClient.Utils.Logs;

namespace TransportMobileClient.Features.StopSelection
{
    public class OutStopSelectionVM : ViewModelBase, IInitialize
    {
        private static readonly ILogger Log = Get<OutStopSelectionVM>();
        
        private readonly SqliteRepository _rep;
        
        private RouteStop _inStop;
        private bool _isInfoVisible;
        private string _info;
        private List<OutStopRowVM> _stops;
        private OutStopRowVM _selectedStop;
        
        public OutStopSelectionVM(CommonServices commonServices, SqliteRepository rep) : base(commonServices)
        {
            _rep = rep;
        }

        /// <summary>
        /// This is async void, but reading "InStop" and loading both run inside the Update
        /// delegate, so their exceptions land in its catch.
        /// </summary>
        public async void Initialize(INavigationParameters ps)
        {
            await Update(async () =>
            {
                _inStop = ps.GetValue<RouteStop>("InStop");
                await LoadStops(_inStop.Number);
            });
        }

        /// <summary>
        /// Info is shown before loading starts and stays visible afterwards only when the list is
        /// empty. After an exception it stays visible with the error text.
        /// </summary>
        private async Task Update(Func<Task> loadAction)
        {
            try
            {
                Info = "Загрузка остановок.\n\nПожалуйста, подождите...";
                IsInfoVisible = true;

                await loadAction();

                if (Stops.Count == 0) Info = "Доступных остановок нет";
                IsInfoVisible = Stops.Count == 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка загрузки списка остановок");
                Info = "Не удалось загрузить список остановок";
            }
        }

        private async Task LoadStops(int inStopNumber)
        {
            var stops = await _rep.Routes.GetOutStops(State.MainVM.Route.GetIdentity(), inStopNumber);
            // The boarding stop can be in the result, and its row is flagged InStop by matching
            // numbers.
            Stops = stops
                .Select(x => new OutStopRowVM(x.Info.Number, x.Info.Name, x.Price, x.Info.Number == inStopNumber, x.IsForwardDirection))
                .ToList();
        }

        public bool IsInfoVisible
        {
            get => _isInfoVisible;
            private set => SetProperty(ref _isInfoVisible, value);
        }
        
        public string Info
        {
            get => _info;
            private set => SetProperty(ref _info, value);
        }
        
        public List<OutStopRowVM> Stops
        {
            get => _stops;
            private set => SetProperty(ref _stops, value);
        }
        
        public OutStopRowVM SelectedStop
        {
            get => _selectedStop;
            set
            {
                // The value is stored first. An InStop row stays selected and starts no
                // navigation.
                SetProperty(ref _selectedStop, value);
                
                if (_selectedStop == null) return;
                if (value.InStop) return;
                
                // Setting null re-enters this setter, which returns at the null check. Clearing
                // the selection lets the same row be chosen again.
                SelectedStop = null;
                ShowMain(value);
            }
        }
        
        /// <summary>
        /// Busy.Run receives a handler that only logs a navigation failure. The exit RouteStop is
        /// rebuilt from just the row's number and name.
        /// </summary>
        private async void ShowMain(OutStopRowVM outStop)
        {
            await Busy.Run(() => Navigation
                .ShowMainWithSelectedStops(new RouteZone(_inStop, new RouteStop(outStop.Number, outStop.Name), outStop.Price, outStop.IsForwardDirection)),
                ex => Log.Error(ex, "Не удалось открыть экран с выбором остановки выхода"));
        }
    }
    
    public record OutStopRowVM(int Number, string Name, decimal Price, bool InStop, bool IsForwardDirection);
}
