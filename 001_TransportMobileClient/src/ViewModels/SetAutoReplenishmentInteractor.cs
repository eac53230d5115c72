/*
 * Sends the auto top-up setting to the server and stores it locally only after the server call
 * completes without error. The request carries the verified phone number, the tariffs file version
 * from the key-value store and the device time. Every failure is rethrown as SaveException, whose
 * message SettingsVM shows to the user as is.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using static System.FormattableString;

namespace TransportMobileClient.ViewModels
{
    internal class SetAutoReplenishmentInteractor : InteractorBase, ISetAutoReplenishmentInteractor
    {
        private readonly IUserDataStorage _userData;
        private readonly SqliteRepository _rep;
        private readonly IServerClient _server;
        private readonly IDeviceTime _deviceTime;

        public SetAutoReplenishmentInteractor(
            IUserDataStorage userData,
            SqliteRepository rep,
            IServerClient server,
            IDeviceTime deviceTime)
        {
            _userData = userData;
            _rep = rep;
            _server = server;
            _deviceTime = deviceTime;
        }
        public async Task Run(bool isAutoReplenishmentEnabled)
        {
            try
            {
                var phoneNumber = await _userData.GetVerifiedPhoneNumber();
                var tariffsFileVer = await _rep.KeyValues.GetTariffsVersion();
                var request = NewAutoReplenishmentRequest(isAutoReplenishmentEnabled, phoneNumber, tariffsFileVer, _deviceTime.Now());
                await _server.SetAutoReplenishment(request);
                // Saving locally only after the server call means a failed request leaves the
                // stored flag unchanged.
                await _userData.SaveAutoReplenishmentEnabled(isAutoReplenishmentEnabled);
                Log.Debug(Invariant($"Успешно задан флаг автопополнения: {isAutoReplenishmentEnabled}"));
            }
            catch (ResponseErrorException ex)
            {
                // Server-reported errors keep the server's own message text for the user.
                throw new SaveException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Any other failure, including reading the phone number or the tariffs version,
                // gets a generic message asking the user to check the connection and retry.
                throw new SaveException(
                    "Ошибка изменения настройки автопополнения. Проверьте Интернет соединение и повторите попытку.",
                    ex);
            }
        }

        private static SetAutoReplenishmentRequest NewAutoReplenishmentRequest(
            bool isAutoReplenishmentEnabled, string phoneNumber, int tariffsFileVer, DateTimeOffset now)
        {
            return new SetAutoReplenishmentRequest
            {
                UseAutoReplenishment = isAutoReplenishmentEnabled,
                PhoneNumber = phoneNumber,
                DeviceTime = now,
                TariffsFileVersion = tariffsFileVer
            };
        }

        private static readonly ILogger Log = Logs.Get<SetAutoReplenishmentInteractor>();
    }

    /// <summary>
    /// The two-argument constructor keeps the original exception so it can be logged.
    /// </summary>
    public class SaveException : Exception
    {
        public SaveException(string message) : base(message) { }
        public SaveException(string message, Exception innerException) : base(message, innerException) { }
    }
}
