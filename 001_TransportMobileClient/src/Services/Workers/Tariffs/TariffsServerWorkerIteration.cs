/*
 * Performs one pass of tariff synchronisation. It reads the verified phone number and the stored
 * tariffs version and logs in to the server once per instance. When a newer version may exist, it
 * requests the tariffs file, deserializes it, replaces the stored tariffs and publishes
 * TariffsUpdated. Every pass ends with a five-minute wait, whether it succeeded or not, and that
 * wait is what paces the caller's loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using Server.Client.Models;
using Server.Client.Models.Data;
using Server.Client.Utils;
using TransportMobileClient.Events;
using TransportMobileClient.Services.DeviceMetrics;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers.Tariffs
{
    public class TariffsServerWorkerIteration : ITariffsServerWorkerIteration
    {
        private static readonly ILogger Log = Logs.Get<TariffsServerWorkerIteration>();
        /// <summary>
        /// The finally block of each Execute waits this long.
        /// </summary>
        public static readonly TimeSpan IntervalBetweenIterations = TimeSpan.FromSeconds(300);

        private readonly IServerClient _server;
        private readonly IUserDataStorage _userData;
        private readonly SqliteRepository _rep;
        private readonly IDeviceMetricsProvider _deviceMetricsProvider;
        private readonly ITasking _tasking;
        private readonly IEvents _events;

        /// <summary>
        /// Set after the first successful Login and never cleared here, so login happens once per
        /// instance.
        /// </summary>
        private bool _isLoggedIn;

        public TariffsServerWorkerIteration(
            IServerClient server,
            IUserDataStorage userData,
            SqliteRepository rep,
            IDeviceMetricsProvider deviceMetricsProvider,
            ITasking tasking,
            IEvents events)
        {
            _server = server;
            _userData = userData;
            _rep = rep;
            _deviceMetricsProvider = deviceMetricsProvider;
            _tasking = tasking;
            _events = events;
        }

        public async Task Execute(CancellationToken cancel)
        {
            try
            {
                string phoneNumber = await _userData.GetVerifiedPhoneNumber();
                int currentTariffsVersion = await _rep.KeyValues.GetTariffsVersion();

                if (await LoginIfNeeded(phoneNumber, currentTariffsVersion, cancel))
                {
                    await LoadTariffsIfNeeded(phoneNumber, currentTariffsVersion, cancel);
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation of the caller's token propagates. Any other cancellation, such
                // as a request timing out, is logged as lost connection and the pass ends
                // normally.
                if (cancel.IsCancellationRequested)
                    throw;
                Log.Error("Ошибка проверки версии тарифов: нет связи с сервером");
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка проверки версии тарифов");
            }
            finally
            {
                // Runs even after a failure or a rethrow. If cancel is already set, the delay
                // throws, and that cancellation replaces whatever outcome the pass had.
                await _tasking.Delay(IntervalBetweenIterations, cancel);
            }
        }

        /// <summary>
        /// Returns false only on the pass that logs in and finds the server version equal to ours:
        /// local 5 and server 5 give false, while server 6 gives true. Once logged in it always
        /// returns true, so every later pass asks for files.
        /// </summary>
        private async Task<bool> LoginIfNeeded(string phoneNumber, int currentTariffsVersion, CancellationToken cancel)
        {
            if (!_isLoggedIn)
            {
                var loginResponse = await Login(phoneNumber, currentTariffsVersion, cancel);
                if (currentTariffsVersion == loginResponse.ServerTariffsFileVersion)
                {
                    return false; // наша версия тарифов актуальна
                }
            }

            return true;
        }

        private async Task<ServerResponse> Login(string phoneNumber, int currentTariffsVersion, CancellationToken cancel)
        {
            var deviceId = await _userData.GetDeviceId();
            var request = TariffsServerWorkerMapper.NewLoginRequest(phoneNumber, currentTariffsVersion, _deviceMetricsProvider.Get(deviceId), DateTimeOffset.Now);
            var response = await _server.Login(request, cancel);
            // Set only after the server call returns, so if Login throws, the next pass tries to
            // log in again.
            _isLoggedIn = true;
            Log.Debug($"Logged in: current tariffs version v{currentTariffsVersion}, server tariffs version v{response.ServerTariffsFileVersion}");
            return response;
        }

        private async Task LoadTariffsIfNeeded(string phoneNumber, int currentTariffsVersion, CancellationToken cancel)
        {
            var request = TariffsServerWorkerMapper.NewFilesRequest(phoneNumber, currentTariffsVersion, DateTimeOffset.Now);
            var response = await _server.GetFiles(request, cancel);

            // A null file means the server had nothing newer than the version sent in the request.
            if (response.TariffsFile == null)
            {
                return; // текущая версия тарифов актуальна
            }

            var data = JsonSerializer.JsonDeserialize<TransportData>(response.TariffsFile);
            // Stored under the version reported by the server, not the one sent.
            await Save(response.ServerTariffsFileVersion, data, cancel);
        }

        private async Task Save(int newTariffsVersion, TransportData data, CancellationToken cancel)
        {
            // A file that deserializes to null is ignored, and the stored version stays as it was.
            if (data == null)
                return;

            await _rep.UpdateTariffs(new TransportMobileClient.Storage.Tariffs(
                newTariffsVersion,
                TariffsServerWorkerMapper.MapToStorageRoutes(data.Trips, data.TripsV2, data.TripsV3),
                TariffsServerWorkerMapper.MapToStoragePasses(data.LongTicketTypes, data.LongTicketTypesV2, data.LongTicketTypesV3),
                TariffsServerWorkerMapper.MapToStoragePassRouteLinks(data.LongTicketBindings, data.LongTicketBindingsV2, data.LongTicketBindingsV3)
            ), cancel);

            Log.Debug($"Saved tariffs v{newTariffsVersion}");
            // Published only after UpdateTariffs has completed, so listeners read the new data.
            _events.Publish<TariffsUpdated>();
        }
    }
}
