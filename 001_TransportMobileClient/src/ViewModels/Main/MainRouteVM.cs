/*
 * Drives the route block of the main screen: it keeps the chosen route, sub-route, QR data and
 * zone in the shared State.MainVM.RouteState, turns that state plus the pass search result into
 * bindable display flags and texts, and hands selection and payment to injected interactors. Every
 * route change goes through SetRouteState, which stores the state, awaits RouteStateChanged, then
 * tries sub-route selection and only if none starts tries zone selection. Payment, QR selection
 * and pass-driven sub-route selection all feed back into that same chain. SetParentBusyVM should
 * be called before use so that the view model and its interactors share one busy indicator.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using TransportMobileClient.Services.QRCode;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main
{
    public class MainRouteVM : ViewModelBase
    {
        /// <summary>
        /// Update picks the "again" variants of these button texts when
        /// MainRouteVMExtensions.IsSameRouteAsBefore reports that the current route matches the
        /// last paid ticket.
        /// </summary>
        internal const string PayDefaultText = "Оплатить проезд";
        internal const string PayAgainText = "Оплатить ещё раз";

        internal const string PayWithPassDefaultText = "Использовать проездной";
        internal const string PayWithPassAgainText = "Проездной ещё раз";

        private readonly MainPayInteractor _payInteractor;
        private readonly MainSelectRouteManuallyInteractor _selectRouteManuallyInteractor;
        private readonly MainSelectRouteByQrCodeInteractor _selectRouteByQrCodeInteractor;
        private readonly MainSelectSubRouteInteractor _selectSubRouteInteractor;
        /// <summary>
        /// Invoked like a delegate in Update with the pass and vehicle id to decide,
        /// asynchronously, whether a choice of payment method is offered.
        /// </summary>
        private readonly MainPayTypeSelectionVisibility _payTypeSelectionVisibility;

        private static readonly ILogger Log = Logs.Get<MainRouteVM>();

        /// <summary>
        /// Awaited by SetRouteState after the new state is stored and before the sub-route and zone
        /// steps; it is invoked directly, so a handler must be attached before any route change.
        /// </summary>
        public event Func<Task> RouteStateChanged;
        /// <summary>
        /// Raised by ResetRouteAndUpdate before the route is cleared; like RouteStateChanged it
        /// needs a handler attached before it fires.
        /// </summary>
        public event Func<Task> ParentUpdateBalanceAndLastTicketRequested;

        /// <summary>
        /// The subscriptions made here route interactor requests back into this view model: a reset
        /// after payment refreshes and clears the route, both selection paths share one no-tariffs
        /// dialog, and a QR-selected route enters the same SetRouteState chain as any other route.
        /// </summary>
        public MainRouteVM(
            CommonServices commonServices,
            MainPayInteractor payInteractor,
            MainSelectRouteManuallyInteractor selectRouteManuallyInteractor,
            MainSelectRouteByQrCodeInteractor selectRouteByQrCodeInteractor,
            MainSelectSubRouteInteractor selectSubRouteInteractor,
            MainPayTypeSelectionVisibility payTypeSelectionVisibility)
            : base(commonServices)
        {
            _payInteractor = payInteractor;
            _selectRouteManuallyInteractor = selectRouteManuallyInteractor;
            _selectRouteByQrCodeInteractor = selectRouteByQrCodeInteractor;
            _selectSubRouteInteractor = selectSubRouteInteractor;
            _payTypeSelectionVisibility = payTypeSelectionVisibility;

            _payInteractor.ResetRouteAndUpdateRequested += ResetRouteAndUpdate;

            _selectRouteManuallyInteractor.ShowNoTariffsErrorRequested += ShowNoTariffsError;
            _selectRouteByQrCodeInteractor.ShowNoTariffsErrorRequested += ShowNoTariffsError;
            _selectRouteByQrCodeInteractor.SetRouteStateRequested += SetRouteState;
        }

        /// <summary>
        /// Starts as true until Update(bool) runs; ShowPayTypeSelection passes the last stored
        /// value to the pay-type screen.
        /// </summary>
        private bool _canBuyTicket = true;

        /// <summary>
        /// One BusyVM instance is shared with all four interactors so that their work and this view
        /// model's IsBusy checks refer to the same busy state.
        /// </summary>
        public void SetParentBusyVM(BusyVM busy)
        {
            Busy = busy;
            _payInteractor.SetBusyVM(busy);
            _selectRouteManuallyInteractor.SetBusyVM(busy);
            _selectRouteByQrCodeInteractor.SetBusyVM(busy);
            _selectSubRouteInteractor.SetBusyVM(busy);
        }

        /// <summary>
        /// State is written first so that event handlers and the following checks read the new
        /// route. A true result from the sub-route step means a sub-route screen opened or a
        /// server-chosen sub-route already ran the chain again, so zone selection is skipped.
        /// Example: a route with zones, no zone and no sub-route need shows the in-stop selection.
        /// </summary>
        public async Task SetRouteState(RouteState state)
        {
            State.MainVM.RouteState = state;
            await RouteStateChanged.Invoke();
            Log.Debug($"After RouteStateChanged: SelectSubRouteIfNeeded()");
            if (await SelectSubRouteIfNeeded(state) == false)
            {
                Log.Debug($"After RouteStateChanged: SelectZoneIfNeeded()");
                await SelectZoneIfNeeded();
            }
        }

        /// <summary>
        /// Нужен ли выбор подмаршрута?
        /// </summary>
        public async Task<bool> SelectSubRouteIfNeeded()
        {
            var state = State.MainVM.RouteState;
            return await SelectSubRouteIfNeeded(state);
        }

        /// <summary>
        /// Checks run in order: no route, already a sub-route, or payment-method choice offered
        /// each mean no sub-route step. The pass flags come from the last SetPassForPayment and the
        /// last Update, so these should be set before a route change that depends on them.
        /// </summary>
        private async Task<bool> SelectSubRouteIfNeeded(RouteState state)
        {
            if (IsRouteSelected() == false)
            {
                Log.Debug($"Выбор подмаршрута не требуется: маршрут не выбран");
                return false;
            }

            if (state.Route.IsSubRoute)
            {
                Log.Debug($"Выбор подмаршрута не требуется: подмаршрут уже выбран");
                return false;
            }

            if (IsPayTypeSelectionVisible)
            {
                Log.Debug($"Выбор подмаршрута не требуется: доступен выбор способа оплаты");
                return false;
            }

            // RouteQr is dereferenced, so a selected route must always come with its QR data.
            var result = await _selectSubRouteInteractor.AfterRouteSelectionOrPassBuying(
                state.Route,
                state.RouteQr.VehicleId,
                IsPassSelectionVisible,
                _passForPaymentSearchResult?.PassForPayment?.Pass?.SubTripRequire == true);
            if (result.ServerSubRoute != null)
            {
                await OnSubRouteSelected(
                    SubRouteManualSelectionType.NoPassSelection,
                    _passForPaymentSearchResult?.PassForPayment?.ActivePass,
                    result.ServerSubRoute);
                // The server chose the sub-route itself, so OnSubRouteSelected has already moved
                // the flow on to zone selection; returning true keeps the caller from starting
                // zone selection a second time.
                return true;
            }
            // With no server-chosen sub-route, the result is whether the interactor started a
            // manual sub-route selection.
            return result.WithSubRouteSelection; 
        }

        /// <summary>
        /// Called after the user picks an active pass: with no sub-route step needed it pays at
        /// once, and with a server-chosen sub-route it applies it and pays through
        /// OnSubRouteSelected. When a manual selection is needed and no server sub-route is
        /// returned, nothing happens here; payment then depends on OnSubRouteSelected being called
        /// with WithPassSelection.
        /// </summary>
        public async Task SelectSubRouteIfNeededOrPay(ActivePass selectedPass)
        {
            var result = await _selectSubRouteInteractor.AfterActivePassSelection(
                State.MainVM.Route,
                State.MainVM.RouteQr.VehicleId,
                selectedPass);

            if (result.WithSubRouteSelection == false)
            {
                await Pay(selectedPass);
            }
            else if (result.ServerSubRoute != null)
            {
                await OnSubRouteSelected(
                    SubRouteManualSelectionType.WithPassSelection,
                    selectedPass,
                    result.ServerSubRoute);
            }
        }

        /// <summary>
        /// Both known selection types replace the route with the sub-route and copy the QR data
        /// with the sub-route's id, keeping the current zone.
        /// </summary>
        public async Task OnSubRouteSelected(
            SubRouteManualSelectionType selectionType,
            ActivePass selectedPass,
            Storage.Route selectedSubRoute)
        {
            if (selectionType == SubRouteManualSelectionType.NoPassSelection)
            {
                // The with expression copies the QR record, so fields such as VehicleId stay as
                // they were and only RouteId changes.
                var routeQr = State.MainVM.RouteQr with
                {
                    RouteId = selectedSubRoute.RouteId
                };
                // SetRouteState runs SelectZoneIfNeeded itself when no further sub-route selection
                // starts.
                await SetRouteState(new RouteState(selectedSubRoute, routeQr, State.MainVM.RouteZone));
            }
            else if (selectionType == SubRouteManualSelectionType.WithPassSelection)
            {
                var routeQr = State.MainVM.RouteQr with
                {
                    RouteId = selectedSubRoute.RouteId
                };
                // Because the new route is a sub-route, SetRouteState skips the sub-route step but
                // may still open zone selection before Pay runs.
                await SetRouteState(new RouteState(selectedSubRoute, routeQr, State.MainVM.RouteZone));

                // Pay reads State.MainVM.RouteState when called, so it pays for the sub-route just
                // stored.
                await Pay(selectedPass);
            }
            else
            {
                // Any other selection type is only logged; no state changes and no payment happen.
                Log.Error($"Not supported sub route selection type: {selectionType}");
            }
        }

        /// <returns>true, если необходим выбор зоны</returns>
        private async Task<bool> SelectZoneIfNeeded()
        {
            // Without a route there is nothing to choose a stop for.
            if (IsRouteSelected() == false)
            {
                return false;
            }

            // A zone is asked for only once: after OnZoneSelected stores a zone, this check is
            // false. Example: HasZones true and RouteZone null shows the in-stop screen and
            // returns true.
            if (State.MainVM.Route.HasZones && State.MainVM.RouteZone == null)
            {
                Log.Debug($"Показываем выбор остановки входа");
                await Navigation.ShowInStopSelection();
                return true;
            }

            Log.Debug($"Не показываем выбор остановки входа: RouteId={State.MainVM.Route.RouteId} RouteHasZones={State.MainVM.Route.HasZones} RouteZone={State.MainVM.RouteZone}");
            return false;
        }

        public async Task OnZoneSelected(RouteZone zone)
        {
            // Runs the whole SetRouteState chain again with the zone filled in, so the zone step
            // then returns false.
            await SetRouteState(State.MainVM.RouteState with { Zone = zone });
        }

        bool _isRouteVisible;
        public bool IsRouteVisible
        {
            get => _isRouteVisible;
            private set => SetProperty(ref _isRouteVisible, value);
        }

        private string _routeInfo;
        public string RouteInfo
        {
            get => _routeInfo;
            private set => SetProperty(ref _routeInfo, value);
        }

        private decimal _amount;
        /// <summary>
        /// Set in Update to the zone price when a zone is chosen, otherwise to the route price.
        /// </summary>
        public decimal Amount
        {
            get => _amount;
            private set => SetProperty(ref _amount, value);
        }

        private int _passLeftTrips;
        public int PassLeftTrips
        {
            get => _passLeftTrips;
            private set => SetProperty(ref _passLeftTrips, value);
        }

        private DateTimeOffset _passEndTime;
        public DateTimeOffset PassEndTime
        {
            get => _passEndTime;
            private set => SetProperty(ref _passEndTime, value);
        }

        private bool _passIsByDate;
        public bool PassIsByDate
        {
            get => _passIsByDate;
            private set => SetProperty(ref _passIsByDate, value);
        }

        private string _payText;
        public string PayText
        {
            get => _payText;
            private set => SetProperty(ref _payText, value);
        }

        private string _payWithPassText;
        public string PayWithPassText
        {
            get => _payWithPassText;
            private set => SetProperty(ref _payWithPassText, value);
        }

        private bool _isPayVisible;
        public bool IsPayVisible
        {
            get => _isPayVisible;
            private set => SetProperty(ref _isPayVisible, value);
        }

        private bool _isPayWithPassVisible;
        public bool IsPayWithPassVisible
        {
            get => _isPayWithPassVisible;
            private set => SetProperty(ref _isPayWithPassVisible, value);
        }

        private bool _isPassSelectionVisible;
        public bool IsPassSelectionVisible
        {
            get => _isPassSelectionVisible;
            private set => SetProperty(ref _isPassSelectionVisible, value);
        }

        private int _passTypeToSelectCount;
        public int PassTypeToSelectCount
        {
            get => _passTypeToSelectCount;
            private set => SetProperty(ref _passTypeToSelectCount, value);
        }

        private bool _isExtendedDescriptionVisible;

        public bool IsExtendedDescriptionVisible
        {
            get => _isExtendedDescriptionVisible;
            private set => SetProperty(ref _isExtendedDescriptionVisible, value);
        }

        private string _extendedDescription;

        public string ExtendedDescription
        {
            get => _extendedDescription;
            private set => SetProperty(ref _extendedDescription, value);
        }

        private bool _passIsActivated;

        /// <summary>
        /// Проездной активирован?
        /// </summary>
        public bool PassIsActivated
        {
            get => _passIsActivated;
            private set => SetProperty(ref _passIsActivated, value);
        }

        private bool _isPayBySbpVisible;

        public bool IsPayBySbpVisible
        {
            get => _isPayBySbpVisible;
            private set => SetProperty(ref _isPayBySbpVisible, value);
        }

        private bool _isPayTypeSelectionVisible;

        /// <summary>
        /// Выбор способа оплаты доступен
        /// </summary>
        public bool IsPayTypeSelectionVisible
        {
            get => _isPayTypeSelectionVisible;
            private set => SetProperty(ref _isPayTypeSelectionVisible, value);
        }

        private bool _isZoneInfoVisible;

        public bool IsZoneInfoVisible
        {
            get => _isZoneInfoVisible;
            private set => SetProperty(ref _isZoneInfoVisible, value);
        }
        
        /// <summary>
        /// InStopName and OutStopName are written only while a zone is set; without one they keep
        /// their previous values and IsZoneInfoVisible is false.
        /// </summary>
        private string _inStopName;
        /// <summary>
        /// Название остановки в дателе стоимости
        /// </summary>
        public string InStopName
        {
            get => _inStopName;
            private set => SetProperty(ref _inStopName, value);
        }

        private string _outStopName;
        /// <summary>
        /// Название остановки в дателе стоимости
        /// </summary>
        public string OutStopName
        {
            get => _outStopName;
            private set => SetProperty(ref _outStopName, value);
        }

        /// <summary>
        /// A non-null route is the only test used here for "route selected".
        /// </summary>
        public bool IsRouteSelected() => State.MainVM.Route != null;

        /// <summary>
        /// Stored only by SetPassForPayment, not by Update, which works from its own argument;
        /// sub-route checks and PayOrSelectRoute read this stored copy.
        /// </summary>
        private PassForPaymentSearchResult _passForPaymentSearchResult;
        public void SetPassForPayment(PassForPaymentSearchResult passForPaymentSearchResult)
        {
            _passForPaymentSearchResult = passForPaymentSearchResult;
        }

        /// <summary>
        /// Recomputes every display property from the shared state and the given pass result; with
        /// no route only IsRouteVisible is changed and all other properties keep their old values.
        /// </summary>
        public async Task Update(bool isLastPaymentTicketVisible, Ticket lastPaymentTicket, PassForPaymentSearchResult passForPaymentSearchResult)
        {
            IsRouteVisible = IsRouteSelected();
            if (IsRouteVisible)
            {
                var route = State.MainVM.Route;
                RouteInfo = route.Name;

                IsZoneInfoVisible = State.MainVM.RouteZone != null;
                if (IsZoneInfoVisible)
                {
                    Amount = State.MainVM.RouteZone.Price;
                    InStopName = State.MainVM.RouteZone.InStop.Name;
                    OutStopName = State.MainVM.RouteZone.OutStop.Name;
                }
                else
                {
                    Amount = route.Price;
                }

                var passForPayment = passForPaymentSearchResult?.PassForPayment;
                // Treated as "one active pass" whenever the search result carries an ActivePass.
                var hasOneActivePass = passForPayment?.ActivePass != null;
                var isSameRouteAsBefore = MainRouteVMExtensions.IsSameRouteAsBefore(
                    isLastPaymentTicketVisible,
                    hasOneActivePass,
                    lastPaymentTicket,
                    passForPayment,
                    route.RouteId);
                // RouteQr is dereferenced here as well, so it must be set whenever a route is.
                IsPayTypeSelectionVisible = await _payTypeSelectionVisibility.Invoke(passForPayment, State.MainVM.RouteQr.VehicleId);
                // The lifted comparison yields false when the search result is null.
                IsPassSelectionVisible = passForPaymentSearchResult?.PassTypeToSelectCount > 0;
                // Example: an active pass with payment-method choice offered leaves both
                // IsPayVisible and IsPayWithPassVisible false; pass types to choose from also hide
                // the plain pay button.
                IsPayVisible = hasOneActivePass == false && IsPassSelectionVisible == false;
                IsPayWithPassVisible = hasOneActivePass && !IsPayTypeSelectionVisible;
                PayText = isSameRouteAsBefore
                    ? PayAgainText
                    : PayDefaultText;
                if (hasOneActivePass)
                {
                    PayWithPassText = isSameRouteAsBefore
                        ? PayWithPassAgainText
                        : PayWithPassDefaultText;

                    PassLeftTrips = passForPayment?.ActivePass?.RemainingTravelCount ?? 0;

                    var endDateTimeUtc = passForPayment?.ActivePass?.EndDateTime;
                    // Without an end date the current local time is shown.
                    PassEndTime = endDateTimeUtc?.ToLocalTime() ?? DateTimeOffset.Now;
                    PassIsByDate = passForPayment?.Pass?.IsByDate == true;

                    // Only passes with delayed activation touch these three properties; such a
                    // pass counts as activated once its active pass has an end date, and until
                    // then the extended description is shown.
                    if (passForPayment?.Pass?.IsDelayedActivation == true)
                    {
                        var isActivated = passForPayment.ActivePass?.EndDateTime != null;

                        IsExtendedDescriptionVisible = !isActivated;
                        ExtendedDescription = passForPayment.Pass?.ExtendedDescription;
                        PassIsActivated = isActivated;
                    }
                    
                }
                else if (IsPassSelectionVisible)
                {
                    // Filled only when there is no active pass but pass types can be chosen.
                    PassTypeToSelectCount = passForPaymentSearchResult?.PassTypeToSelectCount ?? 0;
                }
            }
        }

        /// <summary>
        /// Depends on IsRouteVisible and IsPayVisible from the asynchronous Update, so that one
        /// should run first. Example: canBuyTicket true and route.PayBySbp false hides the SBP
        /// button; canBuyTicket false shows it whenever the plain pay button is shown.
        /// </summary>
        public void Update(bool canBuyTicket)
        {
            _canBuyTicket = canBuyTicket;
            IsPayBySbpVisible = IsRouteVisible && IsPayVisible && (canBuyTicket == false || State.MainVM.Route.PayBySbp);
        }

        /// <summary>
        /// Each read of a command property creates a new command object.
        /// </summary>
        public ICommand CancelCmd => new DelegateCommandAsync(Cancel);

        public async Task Cancel()
        {
            // Clearing goes through SetRouteState so subscribers are notified; with no route, both
            // the sub-route and zone steps return false.
            await SetRouteState(new RouteState(
                null /* route */,
                null /* routeQr */,
                null /* routeZone */));
        }

        public ICommand SelectRouteManuallyCmd => new DelegateCommandAsync(_selectRouteManuallyInteractor.Run);
        public ICommand SelectRouteByQrCodeCmd => new DelegateCommandAsync(SelectRouteByQrCode);
        
        public ICommand PayCmd => new DelegateCommandAsync(PayOrSelectRoute);

        /// <summary>
        /// The same pay button starts QR route selection when no route is chosen yet.
        /// </summary>
        private async Task PayOrSelectRoute()
        {
            if (IsRouteSelected() == false)
            {
                await SelectRouteByQrCode();
            }
            else
            {
                // The active pass from the last SetPassForPayment is used, or null when there is
                // none.
                await Pay(_passForPaymentSearchResult?.PassForPayment?.ActivePass);
            }
        }

        private async Task SelectRouteByQrCode()
        {
            await _selectRouteByQrCodeInteractor.Run();
        }

        public Task Pay(ActivePass pass)
        {
            // The route state is captured at call time and handed to the pay interactor with the
            // pass.
            var payParams = new PayParams(State.MainVM.RouteState, pass);
            return _payInteractor.Run(payParams);
        }

        public ICommand ShowActivePassSelectionCmd => new DelegateCommandAsync(ShowActivePassSelection);

        private async Task ShowActivePassSelection()
        {
            // Taps are ignored while the shared busy state is set.
            if (IsBusy)
            {
                return;
            }

            await Navigation.ShowActivePassSelection();
        }

        public ICommand ShowPayTypeSelectionCmd => new DelegateCommandAsync(ShowPayTypeSelection);

        private async Task ShowPayTypeSelection()
        {
            if (IsBusy)
            {
                return;
            }

            await Navigation.ShowPayTypeSelection(_canBuyTicket);
        }

        /// <summary>
        /// Balance and last ticket are refreshed before the route is cleared, so the handlers of
        /// RouteStateChanged see the refreshed data.
        /// </summary>
        private async Task ResetRouteAndUpdate()
        {
            await ParentUpdateBalanceAndLastTicketRequested.Invoke();
            await Cancel();
        }

        /// <summary>
        /// Shared by the manual and QR selection interactors.
        /// </summary>
        private Task ShowNoTariffsError()
        {
            return Dialogs.ShowNoTariffsError(Log);
        }
    }

    internal static class MainRouteVMExtensions
    {
        /// <summary>
        /// Является ли выбранный маршрут таким же, как последний оплаченный
        /// </summary>
        public static bool IsSameRouteAsBefore(bool isLastPaymentTicketVisible, bool hasOneActivePass, Ticket lastPaymentTicket, PassForPayment passForPayment, int selectedRouteId)
        {
            // Only a visible last ticket for the same route id can count as a repeat.
            if (lastPaymentTicket == null || isLastPaymentTicketVisible == false || selectedRouteId != lastPaymentTicket.RouteId)
            {
                return false;
            }

            if (lastPaymentTicket.IsShort)
            {
                // A repeat of a short ticket means paying the same way again, so it counts only
                // when no active pass is offered now.
                return hasOneActivePass == false;
            }

            if (lastPaymentTicket.IsLong && hasOneActivePass)
            {
                // Example: last ticket bound to active pass 7 and current active pass 7 gives
                // true; pass 8 gives false. When hasOneActivePass is true, ActivePass is non-null,
                // as computed in Update.
                return lastPaymentTicket.ActivePassId == passForPayment.ActivePass.Id;
            }

            // A long ticket with no active pass now, or a ticket that is neither short nor long,
            // is not a repeat.
            return false;
        }
    }
}
