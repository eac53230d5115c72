/*
 * Lists the active passes that match the route on the main screen so the user can pick one, then
 * returns the pick to the previous page. Loading, refresh on ActivePassesUpdated and
 * TicketConfirmedEvent, and the empty-list message follow the same pattern as the full active-pass
 * list, with subscriptions released in Destroy. UsePassCmd navigates back carrying the chosen pass
 * under the SelectedActivePass key, which the receiving page must read with that same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using JetBrains.Annotations;
using NLog;
using Prism.Commands;
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class ActivePassSelectionVM : ViewModelBase, IInitialize, IDestructible
    {
        private readonly ILoadActivePassesInteractor _loadActivePassesInteractor;
        private readonly SubscriptionList            _subscriptions;
        private          bool                        _isInfoVisible;
        private          string?                     _info;
        private          List<ActivePassRow>         _activePasses = new List<ActivePassRow>();

        public ActivePassSelectionVM(CommonServices              commonServices,
                                     ILoadActivePassesInteractor loadActivePassesInteractor)
            : base(commonServices)
        {
            _loadActivePassesInteractor = loadActivePassesInteractor;
            _subscriptions = SubscriptionList.New(new IDisposable[]
            {
                Events.SubscribeUI<TicketConfirmedEvent>(OnTicketConfirmed),
                Events.SubscribeUI<ActivePassesUpdated>(OnActivePassesUpdated)
            });
        }

        public void Destroy()
        {
            _subscriptions.RemoveAll();
        }

        public async void Initialize(INavigationParameters ps)
        {
            try
            {
                Info          = "Загрузка действующих проездных.\n\nПожалуйста, подождите...";
                IsInfoVisible = true;

                await Update();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка загрузки действующих проездных");
                // The loading text is swapped for an error message, and the info panel stays
                // visible.
                Info = "Ошибка загрузки действующих проездных";
            }
        }

        private async void OnActivePassesUpdated(ActivePassesUpdated _)
        {
            try
            {
                await Update();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка обработки события обновления действующих проездных");
            }
        }

        private async void OnTicketConfirmed(TicketConfirmedEvent ev)
        {
            try
            {
                await Update();
                // After refreshing itself, it asks for a wider refresh of active passes through
                // ForceActivePassesUpdate.
                Events.Publish<ForceActivePassesUpdate>();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Ошибка обработки события подтверждения билета: {ev.TicketId}");
            }
        }

        private async Task Update()
        {
            // Reads the route from shared main-screen state and filters by ParentRouteId when it
            // is set, falling back to RouteId. For example, a route with RouteId 7 and
            // ParentRouteId 3 loads passes for 3.
            var route = State.MainVM.Route;
            var passes = await _loadActivePassesInteractor.Run(route.ParentRouteId ?? route.RouteId);

            // The list is replaced only when the value-compared rows differ, so an unchanged
            // reload raises no change notification.
            if(!passes.SequenceEqual(ActivePasses))
            {
                ActivePasses = passes;
            }

            if(ActivePasses.Count == 0)
            {
                Info = "Нет действующих проездных";
            }

            IsInfoVisible = ActivePasses.Count == 0;
        }

        [UsedImplicitly]
        public bool IsInfoVisible
        {
            get => _isInfoVisible;
            private set => SetProperty(ref _isInfoVisible, value);
        }

        [UsedImplicitly]
        public string? Info
        {
            get => _info;
            private set => SetProperty(ref _info, value);
        }

        [UsedImplicitly]
        public List<ActivePassRow> ActivePasses
        {
            get => _activePasses;
            private set => SetProperty(ref _activePasses, value);
        }

        [UsedImplicitly]
        public ICommand UsePassCmd => new DelegateCommandAsync<ActivePassRow>(UsePass);

        private Task UsePass(ActivePassRow selectedRow)
        {
            // Only the stored pass is handed back, not the display row.
            var ps = new NavigationParameters
            {
                { "SelectedActivePass", selectedRow.Source }
            };

            // Goes back rather than forward, so the parameter reaches the page that opened this
            // selection.
            return Navigation.GoBackAsync(ps);
        }



        private static readonly NLog.ILogger Log = Logs.Get<ActivePassSelectionVM>();
    }
}
