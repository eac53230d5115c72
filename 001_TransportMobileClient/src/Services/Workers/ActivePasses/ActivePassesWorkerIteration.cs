/*
 * Performs one refresh round for the active-pass worker, followed by the pause after it. Execute
 * reads the verified phone number and requests that phone's long tickets, stamped with the stored
 * tariffs version and the device time. It passes the mapped passes to the cache for merging and
 * saving, then publishes ActivePassesUpdated. ForceNext is the source the worker cancels to cut
 * the pause short. Each time a pause ends by cancellation the source is replaced, so the next
 * pause starts uncancelled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers.ActivePasses
{
    internal class ActivePassesWorkerIteration : IActivePassesWorkerIteration
    {
        private static readonly ILogger Log = Logs.Get<ActivePassesWorkerIteration>();
        public static readonly TimeSpan IntervalBetweenIterations = TimeSpan.FromSeconds(30);
        private readonly IEvents _events;
        private readonly IServerClient _server;
        private readonly SqliteRepository _rep;
        private readonly ITasking _tasking;
        private readonly IUserDataStorage _userData;
        private readonly IActivePassesWorkerCache _activePassesCache;
        /// <summary>
        /// Null until RecreateForceNext first runs; the worker calls it in Start before any pause
        /// reads the token.
        /// </summary>
        public CancellationTokenSource ForceNext { get; private set; }

        public ActivePassesWorkerIteration(IEvents events, IServerClient server, SqliteRepository rep, ITasking tasking, IUserDataStorage userData, IActivePassesWorkerCache activePassesCache)
        {
            _events = events;
            _server = server;
            _rep = rep;
            _tasking = tasking;
            _userData = userData;
            _activePassesCache = activePassesCache;
        }

        public void RecreateForceNext()
        {
            // The worker cancels ForceNext under the same lock, so it never meets a disposed source.
            lock (this)
            {
                ForceNext?.Dispose();
                ForceNext = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Failures other than loop cancellation are logged and swallowed, so one bad round does
        /// not end the worker; the pause in finally runs after success, failure and loop
        /// cancellation alike.
        /// </summary>
        public async Task Execute(CancellationToken cancel)
        {
            try
            {
                var phoneNumber = await _userData.GetVerifiedPhoneNumber();
                var actualPasses = await GetActivePassesFromServer(phoneNumber, cancel);
                await _activePassesCache.Update(actualPasses, phoneNumber, cancel);
                _events.Publish<ActivePassesUpdated>();
            }
            catch (OperationCanceledException)
            {
                // A cancellation while the loop token is still live came from another source, so
                // it counts as a failed round and is logged as having no connection to the server.
                if (cancel.IsCancellationRequested)
                    throw;
                Log.Error("Ошибка обновления активных проездных: нет связи с сервером");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка обновления активных проездных");
            }
            finally
            {
                await WaitBetweenIterations();
            }
        }

        private async Task<ActivePass[]> GetActivePassesFromServer(string phoneNumber, CancellationToken cancel)
        {
            var tariffsVersion = await _rep.KeyValues.GetTariffsVersion();
            var request = ActivePassesWorkerMapper.NewActivePassesRequest(
                phoneNumber,
                tariffsVersion,
                now: DateTimeOffset.Now);
            var response = await _server.GetLongTickets(request, cancel);
            // A null LongTickets makes the mapper return null, so ToArray throws and Execute logs
            // the round as failed.
            var actualPasses = response.LongTickets
                .MapToStoragePasses(phoneNumber)
                .ToArray();
            return actualPasses;
        }

        private async Task WaitBetweenIterations()
        {
            try
            {
                // Waits on ForceNext only, not on the loop token, which is why Stop cancels
                // ForceNext as well.
                await _tasking.Delay(IntervalBetweenIterations, ForceNext.Token);
            }
            catch (OperationCanceledException)
            {
                // Any cancellation, whether forced or from Stop, gets a fresh source; a cancelled
                // one would end every later pause at once.
                RecreateForceNext();
            }
        }
    }
}
