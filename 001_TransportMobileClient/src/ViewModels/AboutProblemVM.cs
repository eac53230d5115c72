/*
 * Collects a user's problem description and sends it to the server together with zipped app logs,
 * the device id, the verified phone number, the tariffs version and device metrics. MessageBody
 * drives the bound state: each assignment refreshes MessageBodyLength and CanSend, and CanSend in
 * turn enables SendCmd. Send checks IsBusy and wraps SendProblemAndLogs in a busy indicator. On
 * success it shows a confirmation and returns to the main screen; on failure it logs the error and
 * shows an error dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JetBrains.Annotations;
using Prism.Navigation;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Services.DeviceMetrics;
using TransportMobileClient.Services.Support;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using NLog;

namespace TransportMobileClient.ViewModels
{
    public class AboutProblemVM : ViewModelBase
    {
        private readonly ILogsReader             _logsReader;
        private readonly IServerClient           _server;
        private readonly IDeviceMetricsProvider  _deviceMetrics;
        private readonly IUserDataStorage        _userDataStorage;
        private readonly SqliteRepository        _rep;
        private          string                  _messageBody;
        private          bool                    _canSend;
        private          int                     _messageBodyLength;


        public AboutProblemVM(CommonServices            commonServices,
                              ILogsReader               logsReader,
                              IServerClient             server,
                              IDeviceMetricsProvider    deviceMetrics,
                              IUserDataStorage          userDataStorage,
                              SqliteRepository          rep)
            : base(commonServices)
        {
            _logsReader    = logsReader;
            _server        = server;
            _deviceMetrics = deviceMetrics;
            _userDataStorage = userDataStorage;
            _rep             = rep;
        }


        [UsedImplicitly]
        public string MessageBody
        {
            get => _messageBody;
            set
            {
                SetProperty(ref _messageBody, value);
                // Length and send state are recomputed from the new value on each assignment. An
                // empty string gives length 0 and CanSend false, while "abc" gives length 3 and
                // CanSend true.
                MessageBodyLength = _messageBody.Length;
                CanSend = !string.IsNullOrEmpty(MessageBody);
            }
        }

        public bool CanSend
        {
            get => _canSend;
            set => SetProperty(ref _canSend, value);
        }

        [UsedImplicitly]
        public int MessageBodyLength
        {
            get => _messageBodyLength;
            set => SetProperty(ref _messageBodyLength, value);
        }

        /// <summary>
        /// Exposed as a fixed limit for binding; the MessageBody setter itself accepts text of any
        /// length.
        /// </summary>
        [UsedImplicitly]
        public int MaxMessageBodyLength => 128;


        /// <summary>
        /// ObservesCanExecute re-queries CanSend whenever it raises a change, so the command stays
        /// disabled while the message is empty.
        /// </summary>
        public ICommand SendCmd => new DelegateCommandAsync(Send).ObservesCanExecute(() => CanSend);

        private static readonly NLog.ILogger Log = Utils.Logs.Get<AboutProblemVM>();

        private async Task Send()
        {
            // Ignores a second call while a send is already running, so repeated taps do not post
            // the report twice.
            if(IsBusy)
                return;

            try
            {
                await ShowBusy("Отправляем обращение на сервер...");

                await SendProblemAndLogs();

                await HideBusy();
                await Dialogs.ShowInfo("Сообщение отправлено." + Environment.NewLine + "Для получения ответа разработчика просьба использовать телеграм-канал VashBilet.");

                await Navigation.ShowMain(false);
            }
            catch (ResponseErrorException ex)
            {
                // Server-side rejections carry their own text, which is shown to the user as is.
                Log.Error(ex, "Ошибка отправки обращения на сервер");

                await HideBusy();
                await Dialogs.ShowError(ex.ErrorDescription);
            }
            catch (Exception ex)
            {
                // Any other failure, including errors reading logs or storage, is reported to the
                // user as a lost connection.
                Log.Error(ex, "Ошибка отправки обращения на сервер");

                await HideBusy();
                await Dialogs.ShowError("Нет связи с сервером");
            }
        }

        private async Task SendProblemAndLogs()
        {
            // The logs are read and zipped first because their size goes into the request as
            // LogFileSize, and the same payload is sent alongside it.
            var logs = await _logsReader.ReadZipped();

            var deviceId = await _userDataStorage.GetDeviceId();
            var phoneNumber = await _userDataStorage.GetVerifiedPhoneNumber();

            var tariffsVersion = await _rep.KeyValues.GetTariffsVersion();

            await _server.SendProblemAndLogInfo(
                request: new SendProblemAndLogInfoRequest
                {
                    PhoneNumber       = phoneNumber,
                    DeviceTime        = DateTimeOffset.Now,
                    TariffsFileVersion = tariffsVersion,
                    Description       = MessageBody,
                    LogFileSize       = logs.Length,

                    DeviceData = _deviceMetrics.Get(deviceId)
                },

                logs: logs);
        }
    }
}
