/*
 * View model of the main page. It combines four child view models (balance, last ticket, pass
 * purchase, route) and keeps them consistent. App events, route state changes and returns from
 * other pages all lead into a few refresh methods. These re-read the verified phone number and
 * update the children in a fixed order: balance, then last ticket, then the pass lookup, then
 * Update, which feeds each child's result into the next. The subscriptions made in the constructor
 * stay active until Destroy removes them.
 */
using System;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Mvvm;
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Features.Registration;
using TransportMobileClient.Services;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main
{
    /// <summary>
    /// Главная страница - vm
    /// </summary>
    public class MainVM :
        ViewModelBase,
        IDestructible,
        INavigatedAware,
        IInitialize,
        IPageLifecycleAware
    {
        private static readonly NLog.ILogger Log = Utils.Logs.Get<MainVM>();
        
        private readonly IUserDataStorage _userData;
        private readonly IKeyboard _keyboard;
        private readonly GetPassForBuyingInteractor _getPassForBuyingInteractor;
        private readonly IGetPassForPaymentInteractor _getPassForPaymentInteractor;
        private readonly IRegistrationInteractor _registrationInteractor;
        /// <summary>
        /// Reads the results other pages send back. It calls UpdateAll when it finds no specific
        /// result.
        /// </summary>
        private readonly MainVMOnNavigatedTo _mainVmOnNavigatedTo;
        private readonly SubscriptionList _subscriptions;

        /// <summary>
        /// These two fields cache the results of the last UpdatePass, which sets both to null when
        /// no route is selected. Update reads the payment result again.
        /// </summary>
        private Pass _passForBuying;
        private PassForPaymentSearchResult _passForPaymentSearchResult;
        /// <summary>
        /// True while another page is on top. OnActivePassesUpdated then still refreshes the data
        /// but skips RouteVM.SelectSubRouteIfNeeded.
        /// </summary>
        private bool _isNavigatedFrom;
        private bool _isLastSeparatorVisible;
        private bool _isLastTicketVisible;
        private bool _isBuyPassVisible;
        /// <summary>
        /// Taken from the ShowChooseRegion navigation parameter and used up by the first
        /// OnAppearing.
        /// </summary>
        private bool _shouldChooseRegion;
        
        public MainBalanceVM BalanceVM { get; }
        
        public MainLastTicketVM LastTicketVM { get; }

        public MainBuyPassVM BuyPassVM { get; }
        public MainRouteVM RouteVM { get; }

        public MainVM(
            CommonServices commonServices,
            MainBalanceVM balanceVM,
            MainLastTicketVM lastTicketVM,
            MainBuyPassVM buyPassVM,
            MainRouteVM routeVM,
            IUserDataStorage userData,
            IKeyboard keyboard,
            GetPassForBuyingInteractor getPassForBuyingInteractor,
            IGetPassForPaymentInteractor getPassForPaymentInteractor,
            IRegistrationInteractor registrationInteractor)
            : base(commonServices)
        {
            BalanceVM = balanceVM;
            // Each child is given the parent's Busy object instead of keeping a separate one.
            BalanceVM.SetParentBusyVM(Busy);

            LastTicketVM = lastTicketVM;
            LastTicketVM.SetParentBusyVM(Busy);
            // Both visibility events go to one handler because the separator depends on either
            // block.
            LastTicketVM.IsVisibleChanged += OnLastTicketOrBuyPassVisibleChanged;

            BuyPassVM = buyPassVM;
            BuyPassVM.SetParentBusyVM(Busy);
            BuyPassVM.IsVisibleChanged += OnLastTicketOrBuyPassVisibleChanged;

            RouteVM = routeVM;
            RouteVM.SetParentBusyVM(Busy);
            // RouteVM can ask the parent for a balance and last-ticket refresh. Any route state
            // change starts a full UpdateAll.
            RouteVM.ParentUpdateBalanceAndLastTicketRequested += UpdateBalanceAndLastTicket;
            RouteVM.RouteStateChanged += OnRouteStateChanged;
            
            _userData = userData;
            _keyboard = keyboard;
            _getPassForBuyingInteractor = getPassForBuyingInteractor;
            _getPassForPaymentInteractor = getPassForPaymentInteractor;
            _registrationInteractor = registrationInteractor;
            _mainVmOnNavigatedTo = new MainVMOnNavigatedTo(RouteVM, UpdateAll);
            
            // The subscriptions are kept in one list so Destroy can remove all of them together.
            _subscriptions = SubscriptionList.New(
                Events.SubscribeUI<BalanceUpdatedEvent>(OnBalanceUpdated),
                Events.SubscribeUI<TicketConfirmedEvent>(OnTicketConfirmed),
                Events.SubscribeUI<TicketCancelledEvent>(OnTicketCancelled),
                Events.SubscribeUI<ActivePassesUpdated>(OnActivePassesUpdated),
                Events.SubscribeUI<ActiveSbpSubscriptionsUpdated>(OnActiveSbpSubscriptionsUpdated),
                Events.SubscribeUI<SavedRegionIdUpdated>(OnSavedRegionIdUpdated),
                // The balance block shows only where the stored routes have a wallet carrier, and
                // a new user's first tariffs arrive after the main page has opened.
                Events.SubscribeUI<TariffsUpdated>(OnSavedRegionIdUpdated)
            );

            _keyboard.HideKeyboard();
        }

        public void Destroy() => _subscriptions.RemoveAll();

        /// <summary>
        /// Only records that the page was left. No data is refreshed here.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters) => _isNavigatedFrom = true;

        /// <summary>
        /// async void: errors are caught and logged inside MainVMOnNavigatedTo.Invoke, which does
        /// not rethrow them.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            _isNavigatedFrom = false;
            await _mainVmOnNavigatedTo.Invoke(parameters);
        }

        /// <summary>
        /// Event handlers are async void, so each one wraps its body in try/catch and logs failures
        /// rather than letting them escape.
        /// </summary>
        private async void OnBalanceUpdated(BalanceUpdatedEvent ev)
        {
            try
            {
                Log.Debug($"OnBalanceUpdated()");
                await UpdateBalanceAndLastTicket();
                Log.Debug($"Рассчитанный баланс после обновления баланса от сервера: {BalanceVM.Balance}");
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события обновления баланса");
            }
        }

        private async void OnTicketConfirmed(TicketConfirmedEvent ev)
        {
            try
            {
                Log.Debug($"OnTicketConfirmed()");
                await UpdateBalanceAndLastTicket();
                await UpdatePassAndLastTicket();
                // Published only after both refreshes have finished, so anyone listening sees the
                // state that already includes the confirmed ticket.
                Events.Publish<ForceActivePassesUpdate>();
                Log.Debug($"Рассчитанный баланс после подтверждения билета от сервера: {BalanceVM.Balance}");
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события подтверждения билета");
            }
        }

        private async void OnTicketCancelled(TicketCancelledEvent ev)
        {
            try
            {
                Log.Debug($"OnTicketCancelled()");
                await UpdateBalanceAndLastTicket();
                await UpdatePassAndLastTicket();
                Log.Debug($"Рассчитанный баланс после отмены билета: {BalanceVM.Balance}");
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события отмены билета");
            }
        }

        private async void OnActivePassesUpdated(object dummy)
        {
            try
            {
                Log.Debug($"OnActivePassesUpdated()");
                await UpdatePassAndLastTicket();
                // Pass data has already been refreshed above. Only the sub-route step is skipped
                // while another page is on top.
                if (_isNavigatedFrom) {
                    return;
                }
                Log.Debug($"OnActivePassesUpdated(): RouteVM.SelectSubRouteIfNeeded()");
                await RouteVM.SelectSubRouteIfNeeded();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события обновления активного билета из дб-кеша");
            }
        }

        private async void OnActiveSbpSubscriptionsUpdated(object dummy)
        {
            try
            {
                Log.Debug($"OnActiveSbpSubscriptionsUpdated()");
                // The SBP subscription refresh waits until a route is selected.
                if (!RouteVM.IsRouteSelected())
                {
                    return;
                }
                await BalanceVM.UpdateSbpSubscription();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события обновления активной СБП-подписки из дб-кеша");
            }
        }

        /// <summary>
        /// Takes IEvent so one handler can serve both SavedRegionIdUpdated and TariffsUpdated.
        /// </summary>
        private async void OnSavedRegionIdUpdated(IEvent ev)
        {
            try
            {
                Log.Debug($"OnSavedRegionIdUpdated()");
                await UpdateBalanceAndLastTicket();
                await UpdatePassAndLastTicket();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события смены региона");
            }
        }

        public bool IsLastSeparatorVisible
        {
            get => _isLastSeparatorVisible;
            private set => SetProperty(ref _isLastSeparatorVisible, value);
        }

        public bool IsLastTicketVisible
        {
            get => _isLastTicketVisible;
            private set => SetProperty(ref _isLastTicketVisible, value);
        }

        public bool IsBuyPassVisible
        {
            get => _isBuyPassVisible;
            private set => SetProperty(ref _isBuyPassVisible, value);
        }

        private Task OnRouteStateChanged()
        {
            Log.Debug("OnRouteStateChanged()");
            return UpdateAll();
        }

        private void OnLastTicketOrBuyPassVisibleChanged()
        {
            IsLastTicketVisible = LastTicketVM.IsVisible;
            IsBuyPassVisible = BuyPassVM.IsVisible;
            // The separator shows when either block is visible. For example, ticket hidden and
            // buy-pass visible gives a visible separator.
            IsLastSeparatorVisible = IsLastTicketVisible || IsBuyPassVisible;
        }

        private async Task UpdateBalanceAndLastTicket()
        {
            Log.Debug("UpdateBalanceAndLastTicket()");
            // The phone number is read once and shared by both updates. Balance must come first,
            // matching the order used in UpdateAll.
            var phoneNumber = await _userData.GetVerifiedPhoneNumber();
            await UpdateBalance(phoneNumber);
            await UpdateLastTicket(phoneNumber);
        }

        private Task UpdateBalance(string phoneNumber)
        {
            Log.Debug("UpdateBalance()");
            // Balance depends on whether a route is selected and on its Amount, so it must be
            // refreshed after any route change.
            return BalanceVM.Update(phoneNumber, RouteVM.IsRouteSelected(), RouteVM.Amount, 0);
        }

        private Task UpdateLastTicket(string phoneNumber)
        {
            Log.Debug("UpdateLastTicket()");
            return LastTicketVM.Update(phoneNumber);
        }

        private async Task UpdatePassAndLastTicket()
        {
            Log.Debug("UpdatePassAndLastTicket()");
            var phoneNumber = await _userData.GetVerifiedPhoneNumber();
            // The last ticket is reloaded before UpdatePass because the pass lookup uses
            // LastTicketVM.LastTicket. Update then recomputes the combined state from the new pass
            // results.
            await UpdateLastTicket(phoneNumber);
            await UpdatePass(LastTicketVM.LastTicket);
            await Update();
        }
        
        /// <summary>
        /// With no route selected, both results are set to null. These nulls are still passed to
        /// BuyPassVM and RouteVM, so passes left from a previous route are cleared.
        /// </summary>
        private async Task UpdatePass(Ticket lastTicket)
        {
            Log.Debug("UpdatePass()");
            if (!RouteVM.IsRouteSelected())
            {
                _passForBuying = null;
                _passForPaymentSearchResult = null;
            }
            else
            {
                var route = State.MainVM.Route;
                // A sub-route uses its parent's id. For example, ParentRouteId 12 with RouteId 34
                // searches passes for route 12, and ParentRouteId null with RouteId 34 searches
                // route 34.
                var routeId = route.ParentRouteId ?? route.RouteId;
                
                _passForPaymentSearchResult = await _getPassForPaymentInteractor.Run(routeId);
                Log.Debug($"Pass for payment search result: {_passForPaymentSearchResult}");
                
                // The pass-for-buying lookup receives a flag saying whether a payment pass was
                // found, so the payment search must finish first.
                _passForBuying = await _getPassForBuyingInteractor.Run(
                    routeId,
                    lastTicket,
                    _passForPaymentSearchResult != null);

                Log.Debug(_passForBuying != null
                    ? $"Pass for buying found: {_passForBuying}"
                    : $"Pass for buying NOT found");
            }
            
            BuyPassVM.SetPassForBuying(_passForBuying);
            RouteVM.SetPassForPayment(_passForPaymentSearchResult);
        }

        /// <summary>
        /// Order matters here. RouteVM is first updated with the last ticket and the payment search
        /// result. BalanceVM then decides CanBuyTicket from the route's Amount. Only then do
        /// RouteVM and BuyPassVM receive CanBuyTicket and Balance. Reordering these calls would
        /// give them values from the previous round.
        /// </summary>
        private async Task Update()
        {
            Log.Debug("Update()");
            
            BuyPassVM.Update();

            await RouteVM.Update(
                LastTicketVM.IsVisible,
                LastTicketVM.LastPaymentTicket,
                _passForPaymentSearchResult);

            BalanceVM.UpdateCanBuyTicket(RouteVM.IsRouteSelected(), RouteVM.Amount);

            RouteVM.Update(BalanceVM.CanBuyTicket);
            BuyPassVM.Update(BalanceVM.Balance);
        }
        
        /// <summary>
        /// Full refresh that also covers the SBP subscription. It runs on route state changes and
        /// on navigations that carry no recognized result.
        /// </summary>
        private async Task UpdateAll()
        {
            Log.Debug("UpdateAll()");
            var phoneNumber = await _userData.GetVerifiedPhoneNumber();
            await UpdateBalance(phoneNumber);
            await BalanceVM.UpdateSbpSubscription();
            await UpdateLastTicket(phoneNumber);
            await UpdatePass(LastTicketVM.LastTicket);
            await Update();
        }

        public void Initialize(INavigationParameters parameters)
        {
            // GetValue gives false when the key is missing, so the region choice happens only when
            // it was requested.
            _shouldChooseRegion = parameters.GetValue<bool>("ShowChooseRegion");
        }

        public async void OnAppearing()
        {
            _keyboard.HideKeyboard();
            await OnAppearingAsync();
        }

        public async Task OnAppearingAsync()
        {
            if (!_shouldChooseRegion)
                return;

            // The flag is cleared before the awaits, so a second OnAppearing while the region
            // choice is still pending does not start it again.
            _shouldChooseRegion = false;

            var phoneNumber = await _userData.GetVerifiedPhoneNumber();
            await _registrationInteractor.TryChooseRegion(phoneNumber);
        }

        public void OnDisappearing()
        {
        }
    }
}
