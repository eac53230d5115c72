/*
 * Builds the payment choices for the current route: one row per active pass for the route, or for
 * its parent route when there is one, then a final row for paying the route price. The list is
 * rebuilt on Initialize, when active passes are updated and when a ticket is confirmed. Balance
 * events only recompute whether the last row offers SBP payment. Choosing a row navigates back,
 * with the chosen pass's Source or with null under the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using NLog;
using Prism.AppModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System.Windows.Input;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// In rows built by Update exactly one of Pass and Pay is set, and IsPass and IsPay tell which.
    /// </summary>
    public record PayTypeRow(ActivePassRow Pass, PayRow Pay)
    {
        public bool IsPass => Pass != null;
        public bool IsPay => Pay != null;
    }

    /// <summary>
    /// Price is the route price, and IsPayBySbpVisible comes from IsPayBuySbpVisible when the row
    /// is made.
    /// </summary>
    public record PayRow(decimal Price, bool IsPayBySbpVisible);
    
    public class PayTypeSelectionVM : ViewModelBase, IInitialize, IDestructible
    {
        private static readonly ILogger Log = Logs.Get<PayTypeSelectionVM>();

        private readonly ILoadActivePassesInteractor _loadActivePassesInteractor;
        private readonly SubscriptionList _subscriptions;

        private bool _isInfoVisible;
        private string _info;
        private List<PayTypeRow> _payTypes = new List<PayTypeRow>();
        /// <summary>
        /// Starts true and is replaced by the navigation parameter, then by each balance event
        /// comparing the balance with the price.
        /// </summary>
        private bool _canBuyTicket = true;

        public PayTypeSelectionVM(CommonServices commonServices, ILoadActivePassesInteractor loadActivePassesInteractor) : base(commonServices)
        {
            _loadActivePassesInteractor = loadActivePassesInteractor;

            // All three handlers are kept in one list so that Destroy can unsubscribe them
            // together.
            _subscriptions = SubscriptionList.New(
                Events.SubscribeUI<TicketConfirmedEvent>(OnTicketConfirmed),
                Events.SubscribeUI<ActivePassesUpdated>(OnActivePassesUpdated),
                Events.SubscribeUI<BalanceUpdatedEvent>(OnBalanceUpdated)
            );
        }

        public void Destroy()
        {
            _subscriptions.RemoveAll();
        }

        /// <summary>
        /// Exceptions are caught here because an async void method has no caller to receive them.
        /// On failure IsInfoVisible stays true, so the error text replaces the loading text on
        /// screen.
        /// </summary>
        public async void Initialize(INavigationParameters ps)
        {
            try
            {
                _canBuyTicket = ps.GetValue<bool>("CanBuyTicket");
                Info = $"Загрузка действующих проездных.\n\nПожалуйста, подождите...";
                IsInfoVisible = true;

                await Update();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка загрузки действующих проездных");
                Info = $"Ошибка загрузки действующих проездных";
            }
        }

        private async void OnActivePassesUpdated(ActivePassesUpdated ev)
        {
            try
            {
                await Update();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события обновления действующих проездных");
            }
        }

        /// <summary>
        /// Refreshes first and then publishes ForceActivePassesUpdate. If Update throws, the
        /// publish is skipped.
        /// </summary>
        private async void OnTicketConfirmed(TicketConfirmedEvent ev)
        {
            try
            {
                await Update();
                Events.Publish<ForceActivePassesUpdate>();
            }
            catch (Exception e)
            {
                Log.Error(e, $"Ошибка обработки события подтверждения билета: {ev.TicketId}");
            }
        }
                
        private void OnBalanceUpdated(BalanceUpdatedEvent ev)
        {
            try
            {
                Log.Debug("OnBalanceUpdated()");
                // Before the first load there is no pay row to adjust.
                if (PayTypes.Count == 0)
                {
                    return;
                }

                // The last row is always the pay row that Update appends, so Pay is not null.
                // Example: balance 30 and price 40 make _canBuyTicket false, which shows SBP
                // whatever the route's setting is.
                var lastElementIndex = PayTypes.Count - 1;
                var lastElement = PayTypes[lastElementIndex];
                var pay = lastElement.Pay;
                _canBuyTicket = ev.Value >= pay.Price;
                var newIsPayBySbpVisible = IsPayBuySbpVisible();
                if (newIsPayBySbpVisible != pay.IsPayBySbpVisible)
                {
                    // Records are immutable, so a changed copy replaces the row in a new list, which
                    // PayTypes announces to the view.
                    PayTypes = new List<PayTypeRow>(PayTypes) { [lastElementIndex] = lastElement with {Pay = pay with {IsPayBySbpVisible = newIsPayBySbpVisible}} };
                    Log.Debug($"IsPayBySbpVisible updated: {newIsPayBySbpVisible}");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события обновления баланса");
            }
        }

        private async Task Update()
        {
            var route = State.MainVM.Route; 
            // A set ParentRouteId wins: ParentRouteId 7 with RouteId 12 loads the passes for route
            // 7.
            var routeId = route.ParentRouteId is { } parentRouteId ? parentRouteId : route.RouteId;
            var passRows = await _loadActivePassesInteractor.Run(routeId);

            var lastRow = new PayTypeRow(null, new PayRow(State.MainVM.Route.Price, IsPayBuySbpVisible()));
            var payTypes = passRows.Select(x => new PayTypeRow(x, null)).ToList();
            payTypes.Add(lastRow);
            
            // Rows are compared with Equals, which is by value for records, so an unchanged list
            // is not reassigned and raises no change notification.
            if (!payTypes.SequenceEqual(PayTypes))
            {
                PayTypes = payTypes;
            }

            IsInfoVisible = false;
        }

        private bool IsPayBuySbpVisible()
        {
            // The SBP option is shown when a ticket can't be bought, for example when the balance
            // is below the price, or when the route allows SBP.
            return !_canBuyTicket || State.MainVM.Route.PayBySbp;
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

        public List<PayTypeRow> PayTypes
        {
            get => _payTypes;
            private set => SetProperty(ref _payTypes, value);
        }

        /// <summary>
        /// A new command object is created on each read of the property.
        /// </summary>
        public ICommand UsePassCmd => new DelegateCommandAsync<ActivePassRow>(UsePass);
        
        private Task UsePass(ActivePassRow selectedRow)
        {
            // The caller gets the chosen pass's Source, and Pay sends null under the same key to
            // mean paying the route price.
            return Navigation.GoBackAsync(new NavigationParameters
            {
                {"PayTypeSelectionPageParams.SelectedActivePass", selectedRow.Source}
            });
        }
        
        public ICommand PayCmd => new DelegateCommandAsync(Pay);

        private Task Pay()
        {
            return Navigation.GoBackAsync(new NavigationParameters { {"PayTypeSelectionPageParams.SelectedActivePass", null} });
        }
    }
}
