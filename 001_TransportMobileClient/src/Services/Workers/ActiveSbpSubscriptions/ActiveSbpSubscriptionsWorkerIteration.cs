/*
 * Performs one refresh round of the SBP-subscription worker and then pauses. Execute reads the
 * verified phone number and asks the server for the carrier ids that have an active direct-payment
 * subscription, stamping the request with the stored tariffs version and the device time. It saves
 * one row per carrier id through the repository and publishes ActiveSbpSubscriptionsUpdated.
 * Unlike the active-pass round, there is no merge with stored rows. The pause lasts up to 30
 * seconds and ends early when ForceNext is cancelled, after which ForceNext is replaced.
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

namespace TransportMobileClient.Services.Workers.ActiveSbpSubscriptions
{
    internal class ActiveSbpSubscriptionsWorkerIteration : IActiveSbpSubscriptionsWorkerIteration
    {
        private static readonly ILogger Log = Logs.Get<ActiveSbpSubscriptionsWorkerIteration>();
        public static readonly TimeSpan IntervalBetweenIterations = TimeSpan.FromSeconds(30);
        private readonly IEvents _events;
        private readonly IServerClient _server;
        private readonly SqliteRepository _rep;
        private readonly ITasking _tasking;
        private readonly IUserDataStorage _userData;
        /// <summary>
        /// Null until RecreateForceNext first runs; the worker calls it in Start before any pause
        /// reads the token.
        /// </summary>
        public CancellationTokenSource ForceNext { get; private set; }

        public ActiveSbpSubscriptionsWorkerIteration(IEvents events, IServerClient server, SqliteRepository rep, ITasking tasking, IUserDataStorage userData)
        {
            _events = events;
            _server = server;
            _rep = rep;
            _tasking = tasking;
            _userData = userData;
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
        /// Any failure except loop cancellation is logged and swallowed, so a failed round does not
        /// stop the worker; the finally pause runs in every case.
        /// </summary>
        public async Task Execute(CancellationToken cancel)
        {
            try
            {
                var phoneNumber = await _userData.GetVerifiedPhoneNumber();
                var subscriptions = await GetActiveSubscriptionsFromServer(phoneNumber, cancel);
                await _rep.ActiveSbpSubscriptions.UpdateAll(subscriptions, cancel);
                _events.Publish<ActiveSbpSubscriptionsUpdated>();
            }
            catch (OperationCanceledException)
            {
                // A cancellation with the loop token untouched came from somewhere else, so it is
                // logged as having no connection to the server rather than ending the loop.
                if (cancel.IsCancellationRequested)
                    throw;
                Log.Error("Ошибка обновления активных СБП-подписок: нет связи с сервером");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка обновления активных СБП-подписок");
            }
            finally
            {
                await WaitBetweenIterations();
            }
        }

        private async Task<ActiveSbpSubscription[]> GetActiveSubscriptionsFromServer(string phoneNumber, CancellationToken cancel)
        {
            var tariffsVersion = await _rep.KeyValues.GetTariffsVersion();
            var request = ActiveSbpSubscriptionsWorkerMapper.NewActiveSbpSubscriptionsRequest(
                phoneNumber,
                tariffsVersion,
                now: DateTimeOffset.Now);
            var response = await _server.GetDirectPaymentActiveSubscriptions(request, cancel);
            // A null ActiveSubscriptionCarrierIds makes the mapper return null, so ToArray throws
            // and Execute logs the round as failed.
            var subscriptions = response.ActiveSubscriptionCarrierIds
                .MapToStorageActiveSbpSubscription(phoneNumber)
                .ToArray();
            return subscriptions;
        }

        private async Task WaitBetweenIterations()
        {
            try
            {
                // The pause watches only ForceNext, so a forced update or Stop can end it early
                // but the loop token cannot.
                await _tasking.Delay(IntervalBetweenIterations, ForceNext.Token);
            }
            catch (OperationCanceledException)
            {
                // Whatever caused the cancellation, a fresh source is needed, because an already
                // cancelled token would end every later pause at once.
                RecreateForceNext();
            }
        }
    }
}
