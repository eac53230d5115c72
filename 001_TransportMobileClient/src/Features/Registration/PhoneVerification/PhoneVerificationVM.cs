/*
 * View model for the phone registration screen. The user enters a ten-digit number, marks the
 * license as read and requests a code: GetCode makes an RSA key pair, stores the private key, the
 * number and the device id, and registers the device with the server. Once six code characters are
 * entered, Register confirms with the server, saves the verified number and opens the main screen.
 * Each bindable setter starts Update, which recomputes the command flags and copies the fields
 * into the shared State.PhoneVerificationVM; the constructor reads that state back to restore the
 * screen. The SMS subscription made in the constructor lasts until Destroy.
 */
using Server.Client;
using Server.Client.Models;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using static TransportMobileClient.ViewModels.BusyExtensions;
using static Server.Client.ResponseErrorException;
using static TransportMobileClient.ViewModels.NavigationExtensions;
using Xamarin.Essentials;
using TransportMobileClient.ViewModels;
using TransportMobileClient.Utils;
using TransportMobileClient.Storage;
using TransportMobileClient.Services;
using TransportMobileClient.Services.DeviceMetrics;
using TransportMobileClient.Events;
using Prism.Navigation;
using Prism.Common;
using NLog;

namespace TransportMobileClient.Features.Registration.PhoneVerification
{
    public partial class PhoneVerificationVM : ViewModelBase, IInitializeAsync, IDestructible
    {
        private readonly ITestFlagStorage _testFlag;
        private readonly IRsaKeyGenerator _rsaKeyGenerator;
        private readonly IRegistrationInteractor _regInteractor;
        private readonly IUserDataStorage _userDataStorage;
        private readonly IServerClient _server;
        private readonly IDeviceMetricsProvider _deviceMetricsProvider;
        private readonly IPermissionService _permissionService;
        /// <summary>
        /// Holds the SMS subscription from the constructor; Destroy removes it.
        /// </summary>
        private readonly SubscriptionList _subscriptions;
        /// <summary>
        /// A fresh id is made per view-model instance; GetCode sends it as device data and stores
        /// it, and Register saves the stored id, also on another instance.
        /// </summary>
        private readonly string _deviceId = Guid.NewGuid().ToString("N");

        private string _phoneNumber;
        private string _code;
        private bool _canGetCode;
        private bool _canSkipCode;
        private bool _canRegister;
        private bool _isPhoneValid;
        private bool _isCodeRequested;

        private static readonly NLog.ILogger Log = Logs.Get<PhoneVerificationVM>();
        public static readonly string SmsWaitingMsg = "На указанный номер направлено СМС сообщение с кодом подтверждения. " +
            "Пожалуйста, дождитесь СМС и введите код для подтверждения регистрации." + Environment.NewLine +
            "Время отправки может составлять до 3-х минут.";
        private bool _isCodeValid;
        private bool _isLicenseRead;
        /// <summary>
        /// Number for which a code was last requested or restored by SkipCode. It stays null until
        /// then, so IsCodeRequested stays false and SMS bodies are ignored.
        /// </summary>
        private string _lastCodeReceivedFor;


        public PhoneVerificationVM(
            CommonServices commonServices,
            IUserDataStorage userDataStorage,
            IServerClient server,
            IDeviceMetricsProvider deviceMetricsProvider,
            ITestFlagStorage testFlag,
            IRsaKeyGenerator rsaKeyGenerator,
            IRegistrationInteractor regInteractor,
            IPermissionService permissionService) : base(commonServices)
        {
            _userDataStorage = userDataStorage;
            _server = server;
            _deviceMetricsProvider = deviceMetricsProvider;
            _testFlag = testFlag;
            _rsaKeyGenerator = rsaKeyGenerator;
            _regInteractor = regInteractor;
            _permissionService = permissionService;
            // Delivery on the UI thread lets OnSmsReceived set Code, which raises property changes
            // for bound controls.
            _subscriptions = SubscriptionList.New(Events.SubscribeUI<SmsReceivedEvent>(OnSmsReceived));

            // Restores the last values kept in State, with empty strings when none were kept.
            PhoneNumber = State.PhoneVerificationVM.PhoneNumber ?? string.Empty;
            Code = State.PhoneVerificationVM.Code ?? string.Empty;
            IsCodeRequested = State.PhoneVerificationVM.IsCodeRequested;
            IsLicenseRead = State.PhoneVerificationVM.IsLicenseRead;
        }


        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Runs after the constructor, so navigation parameters replace the values restored
            // from State.
            PhoneNumber = parameters.GetValue<string>("PhoneNumber");
            IsLicenseRead = parameters.GetValue<bool>("IsLicenseRead");
            await Update();
        }

        public void Destroy() => _subscriptions.RemoveAll();

        /// <summary>
        /// While a code is awaited for the number, the six-digit code of a received SMS fills the code field as if typed.
        /// </summary>
        private void OnSmsReceived(SmsReceivedEvent sms)
        {
            // Takes the first standalone run of exactly six digits. For example, "code 123456."
            // gives "123456", while "1234567" does not match. A null body is treated as empty.
            var code = Regex.Match(sms.Body ?? "", @"\b\d{6}\b");
            // Fills the field only when the code was requested for the number now shown and the
            // field does not already hold six characters.
            if (_lastCodeReceivedFor == PhoneNumber && !IsCodeValid && code.Success)
                Code = code.Value;
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                SetProperty(ref _phoneNumber, value);
                // Editing the number away from the requested one clears the requested state, and
                // typing it back restores it. For example, after a request for "9001234567",
                // changing one digit gives false, and undoing the change gives true again.
                IsCodeRequested = _lastCodeReceivedFor == value;
                // Update is not awaited, so calls from quick successive edits can overlap.
                _ = Update();
            }
        }

        public string Code
        {
            get => _code;
            set
            {
                SetProperty(ref _code, value);
                _ = Update();
            }
        }

        public bool CanGetCode
        {
            get => _canGetCode;
            private set => SetProperty(ref _canGetCode, value);
        }

        public bool CanSkipCode
        {
            get => _canSkipCode;
            private set => SetProperty(ref _canSkipCode, value);
        }

        public bool CanRegister
        {
            get => _canRegister;
            private set => SetProperty(ref _canRegister, value);
        }

        public bool IsPhoneValid
        {
            get => _isPhoneValid;
            private set => SetProperty(ref _isPhoneValid, value);
        }

        public bool IsCodeRequested
        {
            get => _isCodeRequested;
            private set => SetProperty(ref _isCodeRequested, value);
        }

        public bool IsCodeValid
        {
            get => _isCodeValid;
            // The callback runs only when the value changes, so ValidCodeEntered fires on each
            // change from false to true, not on every six-character edit.
            private set => SetProperty(ref _isCodeValid, value, OnCodeValidChanged);
        }

        private void OnCodeValidChanged()
        {
            if (IsCodeValid) ValidCodeEntered?.Invoke();
        }

        /// <summary>
        /// Starts with an empty handler.
        /// </summary>
        public event Action ValidCodeEntered = () => { };

        public bool IsLicenseRead
        {
            get => _isLicenseRead;
            set
            {
                SetProperty(ref _isLicenseRead, value);
                _ = Update();
            }
        }

        public ICommand RegisterCmd => new DelegateCommandAsync(Register)
            .ObservesCanExecute(() => CanRegister);

        private async Task Register()
        {
            // Ignores presses while the busy overlay from this or another command is shown.
            if (IsBusy) return;
            try
            {
                await Busy.Show("Завершение регистрации...");

                var phone = GetFullPhoneNumber();
                var result = await _server.ConfirmRegistration(new ConfirmRegistrationRequest()
                {
                    PhoneNumber = phone,
                    ConfirmationCode = Code,
                    DeviceTime = DateTimeOffset.Now,
                    TariffsFileVersion = -1,
                });
                // Prefers the device id already in storage, written by GetCode possibly on another
                // instance, and falls back to this instance's id.
                await _userDataStorage.SaveVerifiedPhoneNumber(GetFullPhoneNumber(), result.ServerId,
                    await _userDataStorage.GetDeviceId() ?? _deviceId, result.ReRegisterTimes);
                await _regInteractor.ShowSuccessfulRegistrationMessage(result.OldLitepassUser, result.ReRegisterTimes);

                await Navigation.ShowMain(true);
                await Update();
                // State is cleared after the Update, which writes the current fields into it, so a
                // later return to this screen starts empty.
                State.ResetPhoneVerification();
                await Busy.Hide();
            }
            catch (ResponseErrorException ex)
            {
                Log.Error(ex, "Ошибка регистрации");
                await Busy.Hide();
                var msg = GetResponseErrorMessage(ex);
                await Dialogs.ShowError(msg);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка регистрации");
                await Busy.Hide();
                await Dialogs.ShowError("Нет связи с сервером");
            }
        }

        private static string GetResponseErrorMessage(ResponseErrorException ex)
        {
            return ex.ErrorDescription;
        }

        private bool IsTestMode()
        {
            // A number typed with a leading "0" selects test mode.
            return PhoneNumber.StartsWith("0");
        }

        /// <summary>
        /// Strips spaces and dashes and prefixes the country code. For example, "900 123-45-67"
        /// gives "+79001234567", and in test mode "0123456789" gives "+79123456789", while a number
        /// starting with "000" only gets "+7".
        /// </summary>
        private string GetFullPhoneNumber()
        {
            if (IsTestMode())
            {
                if (!PhoneNumber.StartsWith("000"))
                {
                    return "+79" + PhoneNumber.Substring(1).Replace(" ", "").Replace("-", "");
                }
            }
            return "+7" + PhoneNumber.Replace(" ", "").Replace("-", "");
        }

        public ICommand GetCodeCmd => new DelegateCommandAsync(GetCode)
            .ObservesCanExecute(() => CanGetCode);

        private async Task GetCode()
        {
            if (IsBusy) return;
            try
            {
                await Busy.Show("Запрос кода для подтверждения телефона...");

                // Only the public key is sent to the server; the private key is kept locally for
                // signing.
                var (publicKey, privateKey) = await _rsaKeyGenerator.Generate();

                var isTestMode = IsTestMode();
                // These local writes come before the server call, so they stay in storage even
                // when RegisterNewDevice throws.
                await _testFlag.SetTestMode(isTestMode);
                await _userDataStorage.SaveUnverifiedPhoneNumber(PhoneNumber);
                await _userDataStorage.SaveSignatureKey(privateKey);
                await _userDataStorage.SaveDeviceId(_deviceId);
                await _server.RegisterNewDevice(new RegisterNewDeviceRequest()
                {
                    PublicKey = publicKey,
                    PhoneNumber = GetFullPhoneNumber(),
                    DeviceTime = DateTimeOffset.Now,
                    DeviceData = _deviceMetricsProvider.Get(_deviceId),
                });
                // Remembered so that later edits to PhoneNumber can tell whether this number
                // already has a code pending, and so that an SMS arriving under the info dialog fills it.
                _lastCodeReceivedFor = PhoneNumber;
                await Busy.Hide();
                // The busy overlay is hidden first so the permission prompt and info dialog are
                // visible.
                await _permissionService.RequestPermissionIfNeededAsync(PermissionType.ReceiveSms);
                await Dialogs.ShowInfo(SmsWaitingMsg);
                // Set only after the info dialog closes.
                IsCodeRequested = true;
                await Update();
            }
            catch (ResponseErrorException ex)
            {
                Log.Error(ex, "Ошибка получения кода подтверждения");
                await Busy.Hide();
                var msg = GetResponseErrorMessage(ex);
                await Dialogs.ShowError(msg);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка получения кода подтверждения");
                await Busy.Hide();
                await Dialogs.ShowError("Нет связи с сервером");
            }
        }

        public ICommand ShowLicenseCmd => new DelegateCommandAsync(ShowLicense);

        private Task ShowLicense() => Navigation.ShowLicense();
        
        public ICommand SkipCodeCmd => new DelegateCommandAsync(SkipCode)
            .ObservesCanExecute(() => CanSkipCode);

        /// <summary>
        /// Returns to code entry for the number stored by an earlier GetCode, without requesting a
        /// new code.
        /// </summary>
        private Task SkipCode() => Busy.Run(async () =>
        {
            PhoneNumber = await _userDataStorage.GetUnverifiedPhoneNumber();
            IsLicenseRead = true;
            // The PhoneNumber setter has just computed IsCodeRequested from the old
            // _lastCodeReceivedFor, so both are set here. This lets later edits and incoming SMS
            // treat the restored number as requested.
            IsCodeRequested = true;
            _lastCodeReceivedFor = PhoneNumber;
            await Update();
        }, ex => Log.Error(ex, ""));

        /// <summary>
        /// Recomputes every flag from the current fields and then copies them into State. Only the
        /// CanSkipCode check awaits storage, so the State copy happens after that await.
        /// </summary>
        private async Task Update()
        {
            CanGetCode = CanGetCodeImpl();
            CanRegister = CanRegisterImpl();
            CanSkipCode = await CanSkipCodeImpl();
            IsPhoneValid = IsPhoneValidImpl();
            IsCodeValid = IsCodeValidImpl();
            State.PhoneVerificationVM.PhoneNumber = PhoneNumber;
            State.PhoneVerificationVM.Code = Code;
            State.PhoneVerificationVM.IsCodeRequested = IsCodeRequested;
            State.PhoneVerificationVM.IsLicenseRead = IsLicenseRead;
        }

        /// <summary>
        /// Disabled once the code field holds six characters. For example, with a valid number and
        /// the license read, "12345" gives true here, and "123456" gives false here and true for
        /// CanRegister.
        /// </summary>
        private bool CanGetCodeImpl() =>
            IsPhoneValidImpl()
            && !IsCodeValidImpl()
            && IsLicenseRead;

        private bool CanRegisterImpl() =>
            IsPhoneValidImpl()
            && IsCodeValidImpl()
            && IsLicenseRead;

        /// <summary>
        /// Skip is offered only when storage holds an unverified number and no code is marked as
        /// requested for the current field.
        /// </summary>
        private async Task<bool> CanSkipCodeImpl() =>
            await _userDataStorage.HasUnverifiedPhoneNumber()
            && !IsCodeRequested;

        /// <summary>
        /// Counts characters after stripping spaces and dashes, so "900 123-45-67" becomes
        /// "9001234567", which is ten long and valid. A null number compares null with 10 and is
        /// invalid.
        /// </summary>
        private bool IsPhoneValidImpl() => PhoneNumber?.Replace(" ", "").Replace("-", "").Length == 10;

        /// <summary>
        /// Checks only the length, so any six characters pass. A null code is invalid.
        /// </summary>
        private bool IsCodeValidImpl() => Code?.Length == 6;
    }
}
