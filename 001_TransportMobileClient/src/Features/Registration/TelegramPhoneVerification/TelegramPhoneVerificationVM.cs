/*
 * Drives the registration screen that confirms a phone number through a Telegram link. Changes to
 * the typed number or the licence flag run Update, which recomputes CanRegister and IsPhoneValid
 * and copies both values into shared State so a recreated screen can restore them. Register
 * generates a key pair, stores the private key and device id, asks the server for a link, stores
 * that link with the full phone number, then opens it. CheckStatus runs on the first appearance
 * and on every resume. It reads the stored link back, asks the server whether the link was
 * confirmed and, if so, saves the verified number and moves to the main screen.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Prism.AppModel;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Services;
using TransportMobileClient.Services.DeviceMetrics;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Features.Registration.TelegramPhoneVerification
{
    /// <summary>
    /// Регистрация по телеграму
    /// </summary>
    public partial class TelegramPhoneVerificationVM : ViewModelBase, IApplicationLifecycleAware, IPageLifecycleAware
    {
        /// <summary>
        /// In test mode, a number starting with this part is sent as "+7" plus the typed digits,
        /// like a normal number, instead of having its leading zero replaced by "+79".
        /// </summary>
        private const string TestModePhoneNumberPart = "000";
        private static readonly ILogger Log = Logs.Get<TelegramPhoneVerificationVM>();
        private readonly ITestFlagStorage _testFlag;
        private readonly IRsaKeyGenerator _rsaKeyGenerator;
        private readonly ILauncher _launcher;
        private readonly IRegistrationInteractor _regInteractor;
        private readonly IKeyboard _keyboard;
        private string _phoneNumber;
        private bool _canRegister;
        private bool _isPhoneValid;
        private bool _isLicenseRead;
        private readonly IUserDataStorage _userDataStorage;
        private readonly IServerClient _server;
        /// <summary>
        /// A new id per view model instance; Register stores the one it sends, and CheckStatus
        /// saves that stored id, also when the screen or the app was recreated in between.
        /// </summary>
        private readonly string _deviceId = Guid.NewGuid().ToString("N");
        private readonly IDeviceMetricsProvider _deviceMetricsProvider;
        /// <summary>
        /// Set on the first OnAppearing so the status check there runs once per instance; later
        /// checks come only from OnResume.
        /// </summary>
        private bool _onAppreaingChecked;

        public TelegramPhoneVerificationVM(CommonServices commonServices,
            IUserDataStorage userDataStorage,
            IServerClient server,
            IDeviceMetricsProvider deviceMetricsProvider,
            ITestFlagStorage testFlag,
            IRsaKeyGenerator rsaKeyGenerator,
            ILauncher launcher,
            IRegistrationInteractor regInteractor,
            IKeyboard keyboard) : base(commonServices)
        {
            _userDataStorage = userDataStorage;
            _server = server;
            _deviceMetricsProvider = deviceMetricsProvider;
            _testFlag = testFlag;
            _rsaKeyGenerator = rsaKeyGenerator;
            _launcher = launcher;
            _regInteractor = regInteractor;
            _keyboard = keyboard;
            // Restores a number typed before the screen was recreated; null becomes empty so
            // StartsWith and Replace in the helpers do not fail. The licence flag is read first,
            // because the number's Update writes the state.
            var isLicenseRead = State.TelegramPhoneVerificationVM.IsLicenseRead;
            PhoneNumber = State.TelegramPhoneVerificationVM.PhoneNumber ?? string.Empty;
            IsLicenseRead = isLicenseRead;
            Update();
        }

        /// <summary>
        /// Every assignment, the constructor's included, reruns Update, so the flags and the saved
        /// State follow each keystroke.
        /// </summary>
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                SetProperty(ref _phoneNumber, value);
                Update();
            }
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

        /// <summary>
        /// Like PhoneNumber, each change reruns Update; CanRegister needs both this flag and a
        /// valid number.
        /// </summary>
        public bool IsLicenseRead
        {
            get => _isLicenseRead;
            set
            {
                SetProperty(ref _isLicenseRead, value);
                Update();
            }
        }

        /// <summary>
        /// OnResume and OnAppearing call this without await, so it catches its own errors.
        /// Server-reported errors show the server's description, and anything else shows a
        /// no-connection message. Every path hides the busy indicator before it returns or shows a
        /// dialog.
        /// </summary>
        public async Task CheckStatus()
        {
            try
            {
                await Busy.Show("Проверка статуса регистрации...");

                var telegramLink = await _userDataStorage.GetTelegramLink();
                // With no stored link there is nothing to poll, so the check ends silently without
                // a dialog.
                if (telegramLink == null)
                {
                    await Busy.Hide();
                    return;
                }

                var response = await _server.RegisterTelegramLinkStatus(new RegisterTelegramLinkStatusRequest
                {
                    PhoneNumber = telegramLink.PhoneNumber,
                    TelegramRegisterLink = telegramLink.Link,
                    DeviceTime = DateTimeOffset.Now,
                    TariffsFileVersion = -1,
                });

                // New (still waiting) keeps the stored link, so a later resume or appearing polls the same link
                // again.
                if (response.LinkStatus == TelegramRegistrationStatusEnm.New)
                {
                    await Busy.Hide();
                    await Dialogs.ShowError(response.LinkStatusDescription);
                    return;
                }

                // DifferentPhone and Expired discard the stored link, so the next CheckStatus returns early
                // until the user requests a new link.
                if (response.LinkStatus == TelegramRegistrationStatusEnm.DifferentPhone ||
                    response.LinkStatus == TelegramRegistrationStatusEnm.Expired)
                {
                    await _userDataStorage.DeleteTelegramLink();
                    await Busy.Hide();
                    await Dialogs.ShowError(response.LinkStatusDescription);
                    return;
                }

                // Any status other than New, DifferentPhone or Expired counts as confirmed. The
                // number saved is the one stored with the link, not the current text of the field.
                // The device id falls back to this instance's id when none is stored.
                await _userDataStorage.SaveVerifiedPhoneNumber(
                    telegramLink.PhoneNumber,
                    response.ServerId,
                    await _userDataStorage.GetDeviceId() ?? _deviceId,
                    response.ReRegisterTimes);

                await _regInteractor.ShowSuccessfulRegistrationMessage(response.OldLitepassUser, response.ReRegisterTimes);

                // Resets the shared state that the constructor restores from before leaving this
                // screen.
                State.ResetTelegramPhoneVerification();
                await Navigation.ShowMain(showChooseRegion: true);
                await Busy.Hide();
            }
            catch (ResponseErrorException ex)
            {
                Log.Error(ex, "Ошибка проверки статуса ссылки на Telegram");
                await Busy.Hide();
                var message = GetResponseErrorMessage(ex);
                await Dialogs.ShowError(message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка проверки статуса ссылки на Telegram");
                await Busy.Hide();
                await Dialogs.ShowError("Нет связи с сервером");
            }
        }

        /// <summary>
        /// Observes CanRegister, so the button's enabled state follows each Update.
        /// </summary>
        public ICommand RegisterCmd => new DelegateCommandAsync(Register).ObservesCanExecute(() => CanRegister);

        private async Task Register()
        {
            // Ignores the command while the view model reports busy, so a repeated tap during a
            // request does not ask for a second link.
            if (IsBusy)
            {
                return;
            }

            try
            {
                await Busy.Show("Запрос ссылки для Телеграм...");

                var keys = await _rsaKeyGenerator.Generate();

                // Test mode is decided from the leading zero and stored before any server call.
                var isTestMode = IsTestMode();
                await _testFlag.SetTestMode(isTestMode);

                // The private key and device id are saved before the request, and the matching
                // public key and the same device id are sent in it.
                await _userDataStorage.SaveSignatureKey(keys.privateKey);
                await _userDataStorage.SaveDeviceId(_deviceId);

                var fullPhone = GetFullPhoneNumber();

                var response = await _server.RegisterTelegramNewDevice(new RegisterNewDeviceRequest
                {
                    PublicKey = keys.publicKey,
                    PhoneNumber = fullPhone,
                    DeviceTime = DateTimeOffset.Now,
                    DeviceData = _deviceMetricsProvider.Get(_deviceId)
                });

                // The link is stored with the full number before it is opened, because the app may
                // go to the background at that point and CheckStatus on resume reads exactly this
                // stored pair.
                await _userDataStorage.SaveTelegramLink(response.TelegramRegisterLink, fullPhone);

                await _launcher.OpenAsync(response.TelegramRegisterLink);

                await Busy.Hide();

                Update();
            }
            catch (ResponseErrorException ex)
            {
                Log.Error(ex, "Ошибка получения ссылки на Telegram");
                await Busy.Hide();
                var message = GetResponseErrorMessage(ex);
                await Dialogs.ShowError(message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка получения ссылки на Telegram");
                await Busy.Hide();
                await Dialogs.ShowError("Нет связи с сервером");
            }
        }
        
        public ICommand SkipTelegramCmd => new DelegateCommandAsync(SkipTelegram);

        private async Task SkipTelegram()
        {
            try
            {
                // Passes the typed number and the licence flag to the older verification screen; a
                // failure there is only logged.
                await Navigation.ShowOldPhoneVerification(PhoneNumber, IsLicenseRead);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка открытия старого окна регистрации");
            }
        }

        private static string GetResponseErrorMessage(ResponseErrorException ex)
        {
            return ex.ErrorDescription;
        }

        private bool IsTestMode()
        {
            // Any number typed with a leading 0 counts as test mode.
            return PhoneNumber.StartsWith("0");
        }

        private string GetFullPhoneNumber()
        {
            // Example: "012 345-67-89" is in test mode without the test prefix, so the first
            // character is dropped and the separators are removed, giving "+79123456789". "000
            // 123-45-67" keeps its zeros and becomes "+70001234567". "912 345-67-89" gives
            // "+79123456789".
            if (IsTestMode() && !PhoneNumber.StartsWith(TestModePhoneNumberPart))
            {
                return "+79" + PhoneNumber.Substring(1).Replace(" ", "").Replace("-", "");
            }

            return "+7" + PhoneNumber.Replace(" ", "").Replace("-", "");
        }

        public ICommand ShowLicenseCmd => new DelegateCommandAsync(ShowLicense);

        private Task ShowLicense() => Navigation.ShowLicense();

        private void Update()
        {
            CanRegister = CanRegisterImpl();
            IsPhoneValid = IsPhoneValidImpl();

            State.TelegramPhoneVerificationVM.PhoneNumber = PhoneNumber;
            State.TelegramPhoneVerificationVM.IsLicenseRead = IsLicenseRead;
        }

        private bool CanRegisterImpl()
        {
            return IsPhoneValidImpl() && IsLicenseRead;
        }

        private bool IsPhoneValidImpl()
        {
            // Counts characters after removing spaces and dashes, so "912 345-67-89" gives 10 and
            // passes. The characters themselves are not checked to be digits. A null number yields
            // a null length, which does not equal 10, so it is invalid.
            return PhoneNumber?.Replace(" ", "").Replace("-", "").Length == 10;
        }

        public void OnResume()
        {
            // Each return to the app polls the stored link again, which is how a confirmation made
            // in Telegram is picked up.
            CheckStatus();
        }

        public void OnSleep()
        {
        }

        public void OnAppearing()
        {
            // The keyboard is hidden on every appearance; only the status check is limited to the
            // first.
            _keyboard.HideKeyboard();

            if (!_onAppreaingChecked)
            {
                _onAppreaingChecked = true;
                CheckStatus();
            }
        }

        public void OnDisappearing()
        {
        }
    }
}
