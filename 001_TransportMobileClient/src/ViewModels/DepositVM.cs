/*
 * Drives the balance top-up screen. Navigation parameters supply the bank commission and region,
 * and the typed amount and the chosen method, SBP or card, drive the commission percent and the
 * total shown. Deposit checks the amount and asks the server to start the top-up. For SBP it opens
 * the returned link and goes back; for card it publishes the link through Url and CanNavigate,
 * after which OnUrlNavigating reacts to the gateway's success or rejection address. The
 * auto-replenishment switch mirrors user storage, is refreshed by an event subscription released
 * in Destroy, and saves changes through the interactor.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Prism.Commands;
using Prism.Navigation;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class DepositVM : ViewModelBase, IInitialize, IDestructible
    {
        public DepositVM(
            CommonServices commonServices,
            IServerClient server,
            IUserDataStorage userData,
            SqliteRepository rep,
            ISetAutoReplenishmentInteractor setAutoReplenishmentInteractor,
            ILauncher launcher,
            OpenSbpUrl openSbpUrl
        ) : base(commonServices)
        {
            _server = server;
            _userData = userData;
            _rep = rep;
            _setAutoReplenishmentInteractor = setAutoReplenishmentInteractor;
            _launcher = launcher;
            _openSbpUrl = openSbpUrl;

            // The interactor receives this screen's busy object, so both share one busy state.
            _setAutoReplenishmentInteractor.SetBusyVM(Busy);

            _subscriptions = SubscriptionList.New(
                Events.SubscribeUI<AutoReplenishmentFlagFromServerSaved>(_ => OnAutoReplenishmentFlagFromServerSaved())
            );
        }

        public void Destroy()
        {
            _subscriptions.RemoveAll();
        }

        public async void Initialize(INavigationParameters parameters)
        {
            _bankCommission = parameters.GetValue<decimal>(Params.Commission);
            _region = parameters.GetValue<int>(Params.Region);
            BankCommissionPercent = _bankCommission;
            // Because the SBP flag already starts true and the card flag false, neither setter
            // changes anything here, so CommissionPercent keeps its default zero, which matches
            // SBP.
            SetSbpPayment();

            // Exceptions from the storage read are caught inside TryUpdateAutoReplenishment, since
            // this async void method has no caller to observe them.
            await TryUpdateAutoReplenishment();
        }

        private async Task TryUpdateAutoReplenishment()
        {
            try
            {
                await SetAutoReplenishmentFromStorage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка инициализации экрана пополнения");
            }
        }

        private async void OnAutoReplenishmentFlagFromServerSaved()
        {
            try
            {
                await SetAutoReplenishmentFromStorage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка обработки сохранения флага автопополнения от сервера");
            }
        }

        private async Task SetAutoReplenishmentFromStorage()
        {
            bool? isAutoReplenishmentEnabled =
                await _userData.IsAutoReplenishmentEnabled();

            // A null flag hides the switch; the fields are written directly rather than through
            // the properties so that loading does not trigger a save via
            // OnAutoReplenishmentEnabledChanged.
            _isAutoReplenishmentVisible = isAutoReplenishmentEnabled.HasValue;
            _isAutoReplenishmentEnabled = isAutoReplenishmentEnabled.GetValueOrDefault();
            RaisePropertyChanged(nameof(IsAutoReplenishmentVisible));
            RaisePropertyChanged(nameof(IsAutoReplenishmentEnabled));
        }



        public string Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value, OnAmountChanged);
        }

        void OnAmountChanged()
        {
            // Only integer text counts and zero is rejected, while negatives pass here and are
            // stopped later by the minimum check in Deposit; for example "150" is valid, "0" and
            // "1.5" are not.
            IsAmountValid = int.TryParse(Amount, out var parsedValue) && parsedValue != 0;
            UpdateCommissionSum();
        }

        public bool IsAmountValid
        {
            get => _isAmountValid;
            set => SetProperty(ref _isAmountValid, value);
        }

        public bool IsAutoReplenishmentVisible
        {
            get => _isAutoReplenishmentVisible;
            set => SetProperty(ref _isAutoReplenishmentVisible, value);
        }

        public bool IsAutoReplenishmentEnabled
        {
            get => _isAutoReplenishmentEnabled;
            set
            {
                bool oldValue = _isAutoReplenishmentEnabled;
                // The change handler runs only when the value really changes, and it receives the
                // previous value so it can restore it.
                if (SetProperty(ref _isAutoReplenishmentEnabled, value))
                {
                    OnAutoReplenishmentEnabledChanged(oldValue, _isAutoReplenishmentEnabled);
                }
            }
        }

        private async void OnAutoReplenishmentEnabledChanged(bool oldValue, bool newValue)
        {
            // A change made while busy is not saved, so the switch is put back.
            if (IsBusy)
            {
                // Writing the field instead of the property keeps the handler from running again
                // for the restored value.
                SetProperty(ref _isAutoReplenishmentEnabled, oldValue);
                RaisePropertyChanged(nameof(IsAutoReplenishmentEnabled));
                return;
            }

            try
            {
                await ShowBusy("Сохранение настройки автопополнения.\n\nПожалуйста, подождите...");
                await _setAutoReplenishmentInteractor.Run(newValue);
                await HideBusy();
            }
            catch (Exception ex)
            {
                // A SaveException's message is shown to the user as is; any other error gets a
                // generic text.
                string error = ex is SaveException
                    ? ex.Message
                    : "Ошибка сохранения настроек";
                Log.Error(ex, error);

                // On failure the switch goes back to its old value and the busy indicator is
                // hidden before the error dialog.
                SetProperty(ref _isAutoReplenishmentEnabled, oldValue);
                RaisePropertyChanged(nameof(IsAutoReplenishmentEnabled));

                await HideBusy();
                await Dialogs.ShowError(error);
            }
        }

        public string Url
        {
            get => _url;
            private set => SetProperty(ref _url, value);
        }

        public bool CanNavigate
        {
            get => _canNavigate;
            private set => SetProperty(ref _canNavigate, value);
        }

        public bool IsSbpPayment
        {
            get => _isSbpPayment;
            set => SetProperty(ref _isSbpPayment, value, UpdateCommissionPercent);
        }

        void UpdateCommissionPercent()
        {
            // SBP carries no commission; card uses the bank commission read in Initialize.
            if (IsSbpPayment)
            {
                CommissionPercent = decimal.Zero;
            }
            else
            {
                CommissionPercent = _bankCommission;
            }
        }

        public bool IsCardPayment
        {
            get => _isCardPayment;
            set => SetProperty(ref _isCardPayment, value, UpdateCommissionPercent);
        }

        public decimal CommissionPercent
        {
            get => _commissionPercent;
            set => SetProperty(ref _commissionPercent, value, UpdateCommissionSum);
        }

        public decimal BankCommissionPercent
        {
            get => _bankCommissionPercent;
            set => SetProperty(ref _bankCommissionPercent, value);
        }
        
        void UpdateCommissionSum()
        {
            // Text that is not an integer gives zero, and with zero percent the total equals the
            // amount. Otherwise, 100 at 1.5 percent gives 100 + 1.5 = 101.50, and 15 at 2.35
            // percent gives 15.3525, rounded to 15.35.
            if (!int.TryParse(Amount, out var amount))
            {
                CommissionSum = decimal.Zero;
                return;
            }

            if (CommissionPercent == decimal.Zero)
            {
                CommissionSum = amount;
                return;
            }

            var actualSum = amount + amount * CommissionPercent / 100;
            CommissionSum = RoundToKop(actualSum);
        }

        /// <summary>
        /// Rounds to two decimals with halves away from zero, so 1.005 becomes 1.01.
        /// </summary>
        static decimal RoundToKop(decimal sum) => decimal.Round(sum, 2, MidpointRounding.AwayFromZero);

        public decimal CommissionSum
        {
            get => _commissionSum;
            set => SetProperty(ref _commissionSum, value);
        }

        public ICommand SetSbpPaymentCmd => new DelegateCommand(SetSbpPayment);

        void SetSbpPayment()
        {
            IsSbpPayment = true;
            IsCardPayment = false;
        }

        public ICommand SetCardPaymentCmd => new DelegateCommand(SetCardPayment);

        void SetCardPayment()
        {
            IsSbpPayment = false;
            IsCardPayment = true;
        }

        /// <summary>
        /// ObservesCanExecute re-checks IsAmountValid whenever it raises a change, so the command
        /// follows the amount text; each access of the property builds a new command.
        /// </summary>
        public ICommand DepositCmd => new DelegateCommandAsync(Deposit)
            .ObservesCanExecute(() => IsAmountValid);

        async Task Deposit()
        {
            bool busyShown = false;
            try
            {
                // Checks run in order: amount, then payment method, then busy; each failure
                // returns before anything is sent to the server.
                string error = TryConvertAmountToNumber(out int amount);
                if (!string.IsNullOrEmpty(error))
                {
                    await Dialogs.ShowError(error);
                    return;
                }

                bool isSbp = IsSbpPayment;
                bool isCard = IsCardPayment;

                if (!isSbp && !isCard)
                {
                    await Dialogs.ShowError("Не выбран способ оплаты");
                    return;
                }

                if (IsBusy)
                {
                    return;
                }

                // Busy.Show is called directly rather than through Run, so the busy text is
                // displayed as well as the flag set.
                await Busy.Show("Начало оплаты...");
                busyShown = true;

                StartReplenishmentRequest request = await CreateStartReplenishmentRq(amount, isSbp);
                StartReplenishmentResponse response = await _server.StartReplenishment(request);

                // A response without a gate link is reported as a connection error; the finally
                // block still hides the busy state.
                if (response.GateUrl == null)
                {
                    Log.Error("Ошибка начала пополнения баланса GateUrl == null");
                    string description = "Нет связи с сервером";
                    await Dialogs.ShowError(description);
                    return;
                }

                // For SBP the link is handed to OpenSbpUrl and the screen closes; for card the
                // link is exposed through Url with CanNavigate set.
                if (isSbp)
                {
                    Log.Debug($"Получена ссылка '{response.GateUrl}' для пополнения баланса через СБП");
                    await _openSbpUrl.Invoke(response.GateUrl);
                    await Navigation.GoBackAsync();
                }
                else
                {
                    Url = response.GateUrl;
                    CanNavigate = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка начала пополнения баланса");
                // A ResponseErrorException shows the server's own description; anything else is
                // reported as no connection.
                string description = ex is ResponseErrorException re
                    ? re.ErrorDescription
                    : "Нет связи с сервером";
                await Dialogs.ShowError(description);
            }
            finally
            {
                // Hides only the busy state this call showed, not that of an operation in progress.
                if (busyShown) await Busy.Hide();
            }
        }

        async Task<StartReplenishmentRequest> CreateStartReplenishmentRq(int amount, bool isSbpPayment)
        {
            string phoneNumber = await _userData.GetVerifiedPhoneNumber();
            // -1 is passed as the default value for the tariffs file version key.
            int tariffsFileVersion = await _rep.KeyValues.GetInt("TariffsFileVersion", -1);

            // Source follows the chosen method, and the amount has already been multiplied by 100
            // in TryConvertAmountToNumber.
            return new StartReplenishmentRequest
            {
                Amount = amount,
                ClientTransactionId = "1",
                DeviceTime = DateTimeOffset.Now,
                PhoneNumber = phoneNumber,
                TariffsFileVersion = tariffsFileVersion,
                Source = isSbpPayment ? ReplenishmentSource.SBP : ReplenishmentSource.Card,
                RegionCode = _region,
                RedirectUrl = "https://ticket-portal.example/app"
            };
        }

        /// <summary>
        /// Returns an error message, or an empty string on success. The range 10 to 3000 is
        /// inclusive, and a valid amount comes back multiplied by 100, so 150 becomes 15000. When
        /// parsing fails, amount is zero.
        /// </summary>
        string TryConvertAmountToNumber(out int amount)
        {
            if (!int.TryParse(Amount, out amount))
            {
                return "Неверный формат суммы. Введите целое число.";
            }

            if (amount < MinAmount)
            {
                return $"Введенная сумма меньше минимальной: {MinAmount}₽";
            }

            if (amount > MaxAmount)
            {
                return $"Введенная сумма больше максимальной: {MaxAmount}₽";
            }

            amount *= 100;
            return string.Empty;
        }

        const int MinAmount = 10;
        const int MaxAmount = 3000;

        /// <summary>
        /// True for the gateway's success and rejection addresses, matched by prefix, so navigation
        /// to them can be cancelled while OnUrlNavigating handles the outcome.
        /// </summary>
        public bool ShouldCancelNavigationToUrl(string url) => IsSuccess(url) || IsRejection(url);

        public async void OnUrlNavigating(string url)
        {
            try
            {
                Log.Debug("Navigating url=" + url);

                // Success and rejection both return to the previous page first, then show the
                // matching message; any other address is only logged.
                if (IsSuccess(url))
                {
                    await Navigation.GoBackAndThrowOnError();
                    await Dialogs.ShowInfo("Оплата прошла успешно, ожидайте пополнения счета");
                    return;
                }

                if (IsRejection(url))
                {
                    await Navigation.GoBackAndThrowOnError();
                    await Dialogs.ShowError("Оплата отклонена");
                }
            }
            catch (Exception ex)
            {
                // As an async void method, it logs failures here since no caller can observe them.
                Log.Error(ex, "Неожиданная ошибка OnUrlNavigating(" + url + ")");
            }
        }

        static bool IsRejection(string url) => url.StartsWith(RejectionUrl);
        static bool IsSuccess(string url) => url.StartsWith(SuccessUrl);

        public static class Params
        {
            public const string Region = "Region";
            public const string Commission = "Commission";
        }

        const string SuccessUrl = "https://payment-gate.example/success";
        const string RejectionUrl = "https://payment-gate.example/reject";
        static readonly ILogger Log = Logs.Get<DepositVM>();

        readonly IServerClient _server;
        readonly IUserDataStorage _userData;
        readonly SqliteRepository _rep;
        readonly ISetAutoReplenishmentInteractor _setAutoReplenishmentInteractor;
        readonly ILauncher _launcher;
        readonly OpenSbpUrl _openSbpUrl;
        readonly SubscriptionList _subscriptions;

        decimal _bankCommission;
        int _region;
        string _amount;
        bool _isAmountValid;
        bool _isAutoReplenishmentVisible;
        bool _isAutoReplenishmentEnabled;
        string _url;
        bool _canNavigate;
        bool _isSbpPayment = true;
        bool _isCardPayment;
        decimal _commissionPercent;
        decimal _bankCommissionPercent;
        decimal _commissionSum;

        const decimal SbpCommission = decimal.Zero;
    }
}
