/*
 * Drives the screen for one ticket or pass purchase. It reads a TicketVmData from navigation,
 * copies the ticket's fields into bindable properties, and recomputes display and command flags in
 * Update each time the ticket is reloaded from the repository. While the ticket is still
 * processing, it listens for confirmed, cancelled and direct-payment events, reloads the ticket on
 * each one, and may open the payment link or navigate away on confirmation. A timer runs Update
 * again so that cancelling becomes possible 30 seconds after the ticket's start time. Destroy
 * drops the subscriptions and the timer.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Prism.Navigation;
using Prism.Services;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using Xamarin.Forms;
namespace TransportMobileClient.ViewModels
{
    public class TicketVM : ViewModelBase, IInitializeAsync, IDestructible
    {
        private static readonly ILogger Log = Logs.Get<TicketVM>();

        private readonly SqliteRepository _rep;
        private readonly ITasking _tasking;
        /// <summary>
        /// Timer whose callback is Update. It is stopped at the start of every Update and armed
        /// again only while cancelling is still waiting out its 30-second delay, so at most one
        /// such call is pending.
        /// </summary>
        private readonly IMyTimer _callUpdateForAllowingCancelTimer;
        private readonly OpenSbpUrl _openSbpUrl;

        private Ticket Ticket => _data.Ticket;
        /// <summary>
        /// Holds the ticket and the action to take on confirmation. UpdateTicketAsync replaces it
        /// as a whole, so Ticket reads the latest loaded copy.
        /// </summary>
        private TicketVmData _data;

        /// <summary>
        /// Set once the payment link has been opened, so later reloads or repeated events on this
        /// view model do not open it again.
        /// </summary>
        private bool _wasSbpUrlOpened = false;
        private SubscriptionList _subscriptions;
        /// <summary>
        /// Position of the TicketDirectPaymentStarted subscription in the list built in
        /// InitIfTicketIsProcessing, where it is the third entry. Reordering that list requires
        /// changing this value too.
        /// </summary>
        private const int TicketDirectPaymentStartedSubscriptionIndex = 2;

        /// <summary>
        /// Starts with an empty handler so OnTicketConfirmed can raise it without a null check when
        /// nobody has subscribed.
        /// </summary>
        public event Action TicketConfirmed = () => {};
        
        public TicketVM(
            CommonServices commonServices, 
            SqliteRepository rep, 
            ITasking tasking, 
            IMyTimerFactory timerFactory, 
            OpenSbpUrl openSbpUrl) : base(commonServices)
        {
            _rep = rep;
            _tasking = tasking;
            _openSbpUrl = openSbpUrl;
            _callUpdateForAllowingCancelTimer = timerFactory.InUi(Update);
        }

        /// <summary>
        /// The steps run in a fixed order. Navigation data comes first because every later step
        /// reads Ticket. Then come the plain fields (Update reads DateStart), then the
        /// pass-dependent flags (Update reads IsPassForBuying), then the first Update, and last the
        /// event wiring for a processing ticket. An exception stops the remaining steps and is only
        /// logged, leaving the screen partly filled.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters ps)
        {
            try
            {
                Log.Debug("InitializeAsync() started");

                InitFromNavigationParams(ps);
                InitIndependentFromPass();
                await InitDependentFromPass();
                Update();
                await InitIfTicketIsProcessing();

                Log.Debug("InitializeAsync() finished");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось выполнить инициализацию экрана билета");
            }
        }

        private void InitFromNavigationParams(INavigationParameters ps)
        {
            _data = ps.GetValue<TicketVmData>("Data");
        }

        private void InitIndependentFromPass()
        {
            OrgName = Ticket.OrganizationName;
            // Zero-pads the order number to at least six digits: 42 becomes 000042, while 1234567
            // stays as it is.
            OrderNumber = Ticket.OrderNumber.ToString().PadLeft(6, '0');
            SerialNumber = Ticket.GetMaskedSerialNumber();
            DateStart = Ticket.DateStart.ToLocalTime();
            RouteName = Ticket.RouteName;
            StartBusStop = Ticket.StartBusStop ?? string.Empty;
            EndBusStop = Ticket.EndBusStop ?? string.Empty;
            VehicleId = Ticket.VehicleId;
            Price = Ticket.Price;
            DynamicCode = string.Empty;
        }

        private async Task InitDependentFromPass()
        {
            IsPassForBuying = Ticket.IsPassForBuying;
            IsZoneInfoVisible = !IsPassForBuying && Ticket.StartBusStop.IsNotNullNorEmpty();
            TicketProcessingText = IsPassForBuying
                ? "Проездной оформляется"
                : "Билет оформляется";
            TicketProcessedText = IsPassForBuying
                ? "Проездной"
                : "Билет № " + OrderNumber;
            TicketCanceledText = IsPassForBuying
                ? "Проездной отменён"
                : "Билет отменён";
            CancelProgressText = IsPassForBuying
                ? "Отмена проездного..."
                : "Отмена билета...";

            // For a pass purchase, the pass and its allowed routes are read from the local
            // database. A pass that is not found is logged and both texts are cleared instead of
            // failing.
            if (IsPassForBuying)
            {
                var passId = Ticket.PassId.GetValueOrThrow();
                var pass = await _rep.Passes.ById(passId);
                var allowedRoutes = await _rep.Passes.AllowedRoutes(passId);

                if (pass is null)
                {
                    Log.Error($"Проездной для покупки не найден в БД: Id={passId}");
                    PassForBuyingDescription = null;
                    PassForBuyingRoutes = null;
                }
                else
                {
                    PassForBuyingDescription = $"{pass.Description} - {pass.Price.Formatted()} ₽";
                    // Each route is shown as number plus letter, for example Number 12 and Letter
                    // A give №12A, with routes separated by a comma and a space.
                    PassForBuyingRoutes = string.Join(", ", allowedRoutes.Select(x => $"№{x.Number}{x.Letter}"));
                }
            }
        }

        private async Task InitIfTicketIsProcessing()
        {
            if (Ticket.IsProcessing)
            {
                // The subscriptions are made before the ticket is reloaded, so a confirmation
                // arriving during the reload is still handled. Each of the three handlers ignores
                // events for other ticket ids.
                _subscriptions = SubscriptionList.New(
                    Events.SubscribeUI<TicketConfirmedEvent>(OnTicketConfirmed),
                    Events.SubscribeUI<TicketCancelledEvent>(OnTicketCancelled),
                    Events.SubscribeUI<TicketDirectPaymentStarted>(OnTicketDirectPaymentStarted));

                await UpdateTicketAsync();
                // Confirmed before the subscription (the event, once handled, clears the
                // subscriptions): handled as the event would have been, so the action on
                // confirmation still follows.
                if (Ticket.State == Storage.TicketState.Confirmed && _subscriptions != null)
                {
                    OnTicketConfirmed(new TicketConfirmedEvent(Ticket.Id));
                    return;
                }
                // If the ticket is still processing after the reload and is a direct payment whose
                // link is already known, the link is opened now rather than waiting for the event.
                await NavigateToSbpReplenishmentIfNeeded();
            }
        }

        /// <summary>
        /// Removes the event handlers and disposes the timer, so neither can call back into this
        /// view model after the screen is gone.
        /// </summary>
        public void Destroy()
        {
            UnsubscribeAllEvents();
            _callUpdateForAllowingCancelTimer.Dispose();
        }

        /// <summary>
        /// This is async void because it is an event handler, so every failure is caught and logged
        /// here; nothing can await it.
        /// </summary>
        private async void OnTicketConfirmed(TicketConfirmedEvent ev)
        {
            try
            {
                // Busy is set before the id check, and the finally block clears it in every case,
                // including an event for a different ticket.
                IsBusy = true;
                if (ev.TicketId != Ticket.Id) return;

                Log.Debug($"Ticket is confirmed: Id={ev.TicketId} OrderNumber={Ticket.OrderNumber}");
                // Unsubscribing before the awaits below means that a second confirmation or a
                // cancellation arriving meanwhile is not handled as well.
                UnsubscribeAllEvents();
                await UpdateTicketAsync();
                TicketConfirmed();
                // The confirmed state stays on screen for one second after TicketConfirmed is
                // raised and before any navigation. An Action other than Back or ActivePasses
                // keeps the user on this screen.
                await _tasking.Delay(TimeSpan.FromSeconds(1), CancellationToken.None);

                if (_data.Action == TicketVmActionOnConfirmation.Back)
                {
                    await Navigation.GoBackAsync();
                    return;
                }
                
                if (_data.Action == TicketVmActionOnConfirmation.ActivePasses)
                {
                    await Navigation.ShowActivePasses(fromMenu: false);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события подтверждения билета");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void OnTicketCancelled(TicketCancelledEvent ev)
        {
            try
            {
                // Events for other tickets are ignored. After unsubscribing, the reload lets
                // Update recompute every flag from the stored state.
                if (ev.TicketId != Ticket.Id) return;
            
                Log.Debug($"Ticket is cancelled: Id={ev.TicketId} OrderNumber={Ticket.OrderNumber}");
                UnsubscribeAllEvents();
                await UpdateTicketAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события отмены билета");
            }
        }
        
        private async void OnTicketDirectPaymentStarted(TicketDirectPaymentStarted ev)
        {
            // The id check sits outside the try. This handler stays subscribed until the link is
            // opened, so it can run again on later events while GateUrl is still missing.
            if (ev.TicketId != Ticket.Id) 
                return;

            try
            {
                Log.Debug($"OnTicketDirectPaymentStarted(): TicketId={ev.TicketId}");
                await UpdateTicketAsync();
                await NavigateToSbpReplenishmentIfNeeded();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события начала прямой оплаты");
            }
        }

        /// <summary>
        /// Reloads the ticket by id and, if it is found, puts it into a copy of _data made with a
        /// with-expression, keeping the confirmation Action. When the repository returns null, the
        /// old ticket and the current flags stay unchanged.
        /// </summary>
        private async Task UpdateTicketAsync()
        {
            var t = await _rep.Tickets.ById(Ticket.Id);
            if (t is not null)
            {
                _data = _data with {Ticket = t};
                Update();
            }
        }

        /// <summary>
        /// Most flags are reassigned from the current ticket and device time on every run. The
        /// dynamic-code symbol, weight and color keep their last values while the code is hidden.
        /// </summary>
        private void Update()
        {
            var now = DeviceTime.Now();
            
            TicketState = Ticket.GetTicketState(now);
            IsThankYouVisible = TicketState == TicketStates.Confirmed && !IsPassForBuying;

            _callUpdateForAllowingCancelTimer.Stop();
            // Decides whether the dynamic code is recent enough to show. With DateStart 10:00, an
            // Update run at 10:59 shows it and one run at 11:00 does not. The code also needs an
            // ordinary ticket that is no longer processing.
            var isRecent = now < DateStart.AddHours(1);
            
            IsTicketProcessing = Ticket.IsProcessing;
            IsDynamicCodeVisible = !IsTicketProcessing && isRecent && !IsPassForBuying;
            
            if (IsDynamicCodeVisible)
            {
                DynamicCode = GetDynamicCodeSymbol(Ticket.PictureId).symbol;
                IsDynamicCodeBold = GetDynamicCodeSymbol(Ticket.PictureId).bold;
                DynamicCodeColor = GetDynamicCodeColor(Ticket.PictureColorId);
            }
            
            // Cancellation overrides the visibility computed above, whatever the time.
            if (Ticket.IsCancelled)
            {
                IsDynamicCodeVisible = false;
            }

            IsAmountVisible = Ticket.IsShort || Ticket.IsPassForBuying;
            CanShowQrCode = !IsTicketProcessing && !Ticket.IsCancelled && !Ticket.IsPassForBuying;
            // Requires CheckUrl to be non-null. ShowCheck relies on this through the command's
            // can-execute when it uses the null-forgiving operator.
            CanShowCheck = !IsTicketProcessing && !Ticket.IsCancelled && Ticket.CheckUrl is not null && !Ticket.IsPassForPayment;

            // Cancelling is offered only for a processing ticket with no cancellation requested
            // yet, and only from 30 seconds after DateStart.
            if (IsTicketProcessing && Ticket.IsCancellationRequested is false)
            {
                if (now >= Ticket.DateStart.AddSeconds(30))
                {
                    CanCancel = true;
                }
                else
                {
                    CanCancel = false;
                    // Delay until cancelling is allowed, plus one second so the timer fires past
                    // the boundary. With DateStart 12:00:00 and now 12:00:10, this gives 20 s + 1
                    // s = 21 s, so the next Update runs at 12:00:31 and sets CanCancel.
                    var t = Ticket.DateStart.AddSeconds(30) - now + TimeSpan.FromSeconds(1);
                    _callUpdateForAllowingCancelTimer.ExecuteAfter(t);
                }
            }
            else
            {
                CanCancel = false;
            }

            Log.Debug($"Ticket updated: TicketState={TicketState} " +
                      $"IsDynamicCodeVisible={IsDynamicCodeVisible} IsRecent={isRecent} " +
                      $"Now={now:dd.MM.yyyy HH:mm} DateStart={DateStart} ServerId={Ticket.ServerId}");
        }

        private async Task NavigateToSbpReplenishmentIfNeeded()
        {
            // Requires a direct-payment ticket that is still processing, a known link, and no
            // earlier open on this view model. The flag is set before the await, so a second call
            // during the open returns without opening again.
            if (Ticket.IsDirectPayment && Ticket.IsProcessing && Ticket.GateUrl != null && !_wasSbpUrlOpened)
            {
                _wasSbpUrlOpened = true;
                
                Log.Debug($"Получена ссылка '{Ticket.GateUrl}' для пополнения баланса через СБП");
                // The direct-payment subscription is dropped once the link is used. The
                // null-conditional covers the case where a confirmation or cancellation has
                // already cleared all subscriptions.
                _subscriptions?.RemoveAt(TicketDirectPaymentStartedSubscriptionIndex);
                
                await _openSbpUrl.Invoke(Ticket.GateUrl);
            }
        }

        /// <summary>
        /// Looks up a picture id and returns a fixed non-bold fallback symbol for ids that are not
        /// in the map. The color lookup below works the same way with its own fallback.
        /// </summary>
        public static (string symbol, bool bold) GetDynamicCodeSymbol(string value)
        {
            return TicketSymbolNameToRepresentationMap.GetOrDefault(value, ("\uF111", false));
        }

        public static Color GetDynamicCodeColor(string colorName)
        {
            return TicketSymbolNameToColorMap.GetOrDefault(colorName, Color.FromHex("0000FF"));
        }

        /// <summary>
        /// Nulling the field after removal is what the confirmed check in InitIfTicketIsProcessing
        /// and the null-conditional in NavigateToSbpReplenishmentIfNeeded test for.
        /// </summary>
        private void UnsubscribeAllEvents()
        {
            _subscriptions?.RemoveAll();
            _subscriptions = null;
        }

        #region Public Properties

        private bool _isPassForBuying;
        public bool IsPassForBuying
        {
            get => _isPassForBuying;
            private set => SetProperty(ref _isPassForBuying, value);
        }
        
        private string _passForBuyingDescription;
        public string PassForBuyingDescription
        {
            get => _passForBuyingDescription;
            private set => SetProperty(ref _passForBuyingDescription, value);
        }
        
        private string _passForBuyingRoutes;
        public string PassForBuyingRoutes
        {
            get => _passForBuyingRoutes;
            private set => SetProperty(ref _passForBuyingRoutes, value);
        }

        private bool _isTicketProcessing;
        public bool IsTicketProcessing
        {
            get => _isTicketProcessing;
            private set => SetProperty(ref _isTicketProcessing, value);
        }

        private string _ticketProcessingText;
        public string TicketProcessingText
        {
            get => _ticketProcessingText;
            private set => SetProperty(ref _ticketProcessingText, value);
        }

        private string _ticketProcessedText;
        public string TicketProcessedText
        {
            get => _ticketProcessedText;
            private set => SetProperty(ref _ticketProcessedText, value);
        }

        private string _ticketCanceledText;
        public string TicketCanceledText
        {
            get => _ticketCanceledText;
            private set => SetProperty(ref _ticketCanceledText, value);
        }

        private bool _isThankYouVisible;
        public bool IsThankYouVisible
        {
            get => _isThankYouVisible;
            private set => SetProperty(ref _isThankYouVisible, value);
        }

        private string _cancelProgressText;
        public string CancelProgressText
        {
            get => _cancelProgressText;
            private set => SetProperty(ref _cancelProgressText, value);
        }
        
        private TicketStates _ticketState;
        public TicketStates TicketState
        {
            get => _ticketState;
            private set => SetProperty(ref _ticketState, value);
        }

        private bool _isDynamicCodeVisible;
        public bool IsDynamicCodeVisible
        {
            get => _isDynamicCodeVisible;
            private set => SetProperty(ref _isDynamicCodeVisible, value);
        }

        private string _orgName;
        public string OrgName
        {
            get => _orgName;
            private set => SetProperty(ref _orgName, value);
        }

        private string _orderNumber;
        public string OrderNumber
        {
            get => _orderNumber;
            private set => SetProperty(ref _orderNumber, value);
        }
        
        private string _serialNumber;
        public string SerialNumber
        {
            get => _serialNumber;
            private set => SetProperty(ref _serialNumber, value);
        }

        private DateTimeOffset _dateStart;
        public DateTimeOffset DateStart
        {
            get => _dateStart;
            private set => SetProperty(ref _dateStart, value);
        }

        private string _routeName;
        public string RouteName
        {
            get => _routeName;
            private set => SetProperty(ref _routeName, value);
        }

        private bool _isZoneInfoVisible;
        public bool IsZoneInfoVisible
        {
            get => _isZoneInfoVisible;
            private set => SetProperty(ref _isZoneInfoVisible, value);
        }

        private string _startBusStop;
        public string StartBusStop
        {
            get => _startBusStop;
            private set => SetProperty(ref _startBusStop, value);
        }

        private string _endBusStop;
        public string EndBusStop
        {
            get => _endBusStop;
            private set => SetProperty(ref _endBusStop, value);
        }

        private string _vehicleId;
        public string VehicleId
        {
            get => _vehicleId;
            private set => SetProperty(ref _vehicleId, value);
        }

        private decimal _price;
        public decimal Price
        {
            get => _price;
            private set => SetProperty(ref _price, value);
        }
        
        private string _dynamicCode;
        public string DynamicCode
        {
            get => _dynamicCode;
            private set => SetProperty(ref _dynamicCode, value);
        }
        
        private bool _isDynamicCodeBold;
        public bool IsDynamicCodeBold
        {
            get => _isDynamicCodeBold;
            private set => SetProperty(ref _isDynamicCodeBold, value);
        }
        
        private Color _dynamicCodeColor;
        public Color DynamicCodeColor
        {
            get => _dynamicCodeColor;
            private set => SetProperty(ref _dynamicCodeColor, value);
        }

        private bool _canShowQrCode;
        
        public bool CanShowQrCode
        {
            get => _canShowQrCode;
            private set => SetProperty(ref _canShowQrCode, value);
        }

        private bool _canShowCheck;
        
        public bool CanShowCheck
        {
            get => _canShowCheck;
            private set => SetProperty(ref _canShowCheck, value);
        }

        private bool _canCancel;
        public bool CanCancel
        {
            get => _canCancel;
            private set => SetProperty(ref _canCancel, value);
        }

        private bool _isAmountVisible;
        public bool IsAmountVisible
        {
            get => _isAmountVisible;
            private set => SetProperty(ref _isAmountVisible, value);
        }

        #endregion

        #region Public Commands

        /// <summary>
        /// Each read of the property builds a new command. ObservesCanExecute ties its enabled
        /// state to CanShowQrCode, and failures are passed to the logging callback of Busy.Run.
        /// </summary>
        public ICommand ShowQrCodeCmd => new DelegateCommandAsync(ShowQrCode).ObservesCanExecute(() => CanShowQrCode);

        private Task ShowQrCode() =>
            Busy.Run(() => Navigation.ShowTicketQrCode(Ticket),
                ex => Log.Error(ex, "Не удалось открыть экран QR-кода билета"));

        public ICommand ShowCheckCmd => new DelegateCommandAsync(ShowCheck).ObservesCanExecute(() => CanShowCheck);

        private Task ShowCheck() =>
            Busy.Run(() => Navigation.ShowTicketCheck(Ticket.CheckUrl!),
                ex => Log.Error(ex, "Не удалось открыть экран чека билета"));
        
        public ICommand CancelCmd => new DelegateCommandAsync(Cancel).ObservesCanExecute(() => CanCancel);

        private Task Cancel() => 
            Busy.Run(async () =>
                {
                    // Only when the repository reports success is the in-memory ticket marked
                    // CancellationRequested and Update run again, so CanCancel and the other flags
                    // follow the new state. On failure the screen is left unchanged.
                    var successfully = await _rep.Tickets.UpdateTicketAsCancellationRequested(Ticket.Id);
                    
                    if(successfully)
                    {
                        Ticket.State = Storage.TicketState.CancellationRequested;
                        Update();
                    }
                },
                ex => Log.Error(ex, "Не удалось отменить билет"));
        
        #endregion

    }
}
