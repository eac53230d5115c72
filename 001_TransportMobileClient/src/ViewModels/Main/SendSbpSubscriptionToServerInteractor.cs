/*
 * Sends the user's choice to turn the SBP subscription for a carrier on or off to the server. If
 * the server returns a gate link, it opens that link. Invoke wraps the request in a busy indicator
 * and refuses to start while already busy. It turns failures into error dialogs and reports
 * success through its boolean result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using Server.Client.Models;
using Server.Client.Models.DirectPayment;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main
{
    /// <summary>
    /// Отправить СБП-подписку на сервер
    /// </summary>
    public class SendSbpSubscriptionToServerInteractor : InteractorBase, ISendSbpSubscriptionToServerInteractor
    {
        private static readonly ILogger Log = Logs.Get<SendSbpSubscriptionToServerInteractor>();

        private readonly IServerClient _server;
        private readonly IDeviceTime _deviceTime;
        private readonly IUserDataStorage _userData;
        private readonly ILauncher _launcher;
        private readonly IAppDialogService _dialogs;
        private readonly KeyValueRepository _keyValueRep;
        private readonly OpenSbpUrl _openSbpUrl;

        public SendSbpSubscriptionToServerInteractor(
            IServerClient server,
            IDeviceTime deviceTime,
            IUserDataStorage userData,
            ILauncher launcher,
            IAppDialogService dialogs,
            KeyValueRepository keyValueRep,
            OpenSbpUrl openSbpUrl)
        {
            _server = server;
            _deviceTime = deviceTime;
            _userData = userData;
            _launcher = launcher;
            _dialogs = dialogs;
            _keyValueRep = keyValueRep;
            _openSbpUrl = openSbpUrl;
        }

        public async Task<bool> Invoke(bool isSbpSubscriptionEnabled, int carrierId)
        {
            try
            {
                // While IsBusy is set, the call returns false straight away without contacting the
                // server or showing any dialog.
                if (IsBusy)
                {
                    return false;
                }

                await ShowBusy("Отправка статуса автоподписки на сервер.\nЖдите...");
                await InvokeImpl(isSbpSubscriptionEnabled, carrierId);
                await HideBusy();
                return true;
            }
            catch (ResponseErrorException ex)
            {
                // Errors reported by the server show their own message. Any other exception shows
                // a fixed text. Both paths hide the busy indicator first and return false.
                await HideBusy();
                Log.Error(ex, "Ошибка отправки статуса автоподписки на сервер");
                await _dialogs.ShowError(ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                await HideBusy();
                Log.Error(ex, "Ошибка отправки статуса автоподписки на сервер");
                await _dialogs.ShowError("Ошибка отправки статуса автоподписки на сервер");
                return false;
            }
        }

        private async Task InvokeImpl(bool isSbpSubscriptionEnabled, int carrierId)
        {
            // The request carries the verified phone number, the stored tariffs version and the
            // device's local time with its UTC offset.
            var request = new DirectPaymentSubscribeOnCarrierRequest
            {
                Subscribe = isSbpSubscriptionEnabled,
                CarrierId = carrierId,
                PhoneNumber = await _userData.GetVerifiedPhoneNumber(),
                TariffsFileVersion = await _keyValueRep.GetTariffsVersion(),
                DeviceTime = _deviceTime.Now()
            };
            
            // CancellationToken.None means the request cannot be cancelled from here once it has
            // started.
            var response = await _server.SubscribeDirectPaymentOnCarrier(request, CancellationToken.None);
            
            // A null GateUrl needs no further step. Otherwise OpenSbpUrl opens the returned link.
            if (response.GateUrl != null)
            {
                Log.Debug($"Открываем ссылку на автоподписку: {response.GateUrl}");
                await _openSbpUrl.Invoke(response.GateUrl);
            }
        }
    }
}
