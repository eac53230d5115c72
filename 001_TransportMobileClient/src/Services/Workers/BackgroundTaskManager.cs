/*
 * Runs five background server workers as one unit and tracks whether they are stopped, paused or
 * running. Start builds a fresh set of workers around one shared Tasking, then starts each one.
 * Pause stops them all and remembers the paused state so that Resume can build and start a new
 * set. Stop awaits every worker, drops all of them and returns to None. Nothing here serializes
 * calls, so overlapping Start and Stop calls are left to the caller to order.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using TransportMobileClient.Events;
using TransportMobileClient.Services.DeviceMetrics;
using TransportMobileClient.Services.Workers.ActivePasses;
using TransportMobileClient.Services.Workers.ActiveSbpSubscriptions;
using TransportMobileClient.Services.Workers.Tariffs;
using TransportMobileClient.Services.Workers.TicketSender;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers
{
    public class BackgroundTaskManager : IBackgroundServerWorker
    {
        private static readonly ILogger Log = Logs.Get<BackgroundTaskManager>();

        private readonly IServerClient _server;
        private readonly INotificationManager _notificationManager;
        private readonly IUserDataStorage _userData;
        private readonly SqliteRepository _rep;
        private readonly IDeviceMetricsProvider _deviceMetricsProvider;
        private readonly IEvents _events;

        private TariffsServerWorker _tariffs;
        private BalanceUpdaterServerWorker _balance;
        private TicketsSenderServerWorker _tickets;
        private ActivePassesServerWorker _activePasses;

        private ActiveSbpSubscriptionsWorker _activeSbpSubscriptions;
        private TaskManagerState _state;

        public BackgroundTaskManager(IServerClient server, INotificationManager notificationManager, IUserDataStorage userData, SqliteRepository rep, IDeviceMetricsProvider deviceMetricsProvider, IEvents events)
        {
            _server = server;
            _notificationManager = notificationManager;
            _userData = userData;
            _rep = rep;
            _deviceMetricsProvider = deviceMetricsProvider;
            _events = events;
            _state = TaskManagerState.None;
        }

        public void Start()
        {
            // Start runs from both None and Paused and always builds new worker instances; a
            // repeated Start while Running is ignored.
            if (_state == TaskManagerState.Running) return;

            Log.Debug("Starting background services");
            // All five workers and their iterations share this single Tasking instance.
            var tasking = new Tasking();
            _tariffs = new TariffsServerWorker(tasking,
                new TariffsServerWorkerIteration(_server, _userData, _rep, _deviceMetricsProvider, tasking, _events));
            _balance = new BalanceUpdaterServerWorker(_rep, _server, _userData, _events, _notificationManager, tasking);
            _tickets = NewTicketSenderWorker(tasking);
            _activePasses = NewActivePassesWorker(tasking);
            _activeSbpSubscriptions = NewActiveSbpSubscriptionsWorker(tasking);
            
            // The Tasks returned by the Start calls are not awaited; the balance and ticket
            // workers run their loops through Task.Run, so their Start returns at once.
            _tariffs.Start();
            _balance.Start();
            _tickets.Start();
            _activePasses.Start();
            _activeSbpSubscriptions.Start();
            _state = TaskManagerState.Running;
        }

        TicketsSenderServerWorker NewTicketSenderWorker(Tasking tasking)
        {
            DirectPaymentTicketSender directSender =
                new DirectPaymentTicketSender(_rep, _events, _server);

            return new TicketsSenderServerWorker(_events, tasking, new TicketsSenderServerWorkerIteration(_events, _server,
                _rep, tasking, directSender));
        }

        ActivePassesServerWorker NewActivePassesWorker(Tasking tasking)
        {
            var repo = new ActivePassesWorkerCache(_rep);
            return new ActivePassesServerWorker(_events, tasking, new ActivePassesWorkerIteration(_events, _server, _rep, tasking,
                _userData, repo));
        }

        private ActiveSbpSubscriptionsWorker NewActiveSbpSubscriptionsWorker(Tasking tasking)
        {
         return new ActiveSbpSubscriptionsWorker(_events, tasking, new ActiveSbpSubscriptionsWorkerIteration(_events, _server, _rep, tasking, _userData));
        }


        public async Task Pause()
        {
            if (_state == TaskManagerState.Running)
            {
                Log.Debug("Pause(): stopping background services");
                // Stop leaves the state at None, and the next line overwrites it with Paused so
                // that Resume will restart the workers.
                await Stop();
                _state = TaskManagerState.Paused;
            }
        }

        public void Resume()
        {
            if (_state == TaskManagerState.Paused)
            {
                Log.Debug("Resume(): starting background services");
                Start();
            }
        }

        public async Task Stop()
        {
            Log.Debug("Stopping background services");
            // All five fields are assigned together in Start and cleared together below, so
            // checking _tariffs alone tells whether there is anything to stop.
            if (_tariffs != null)
                await Task.WhenAll(_tariffs.Stop(), _balance.Stop(), _tickets.Stop(), _activePasses.Stop(), _activeSbpSubscriptions.Stop());
            Log.Debug("All background services stopped!");
            _tariffs = null;
            _balance = null;
            _tickets = null;
            _activePasses = null;
            _activeSbpSubscriptions = null;
            // Stop called while Paused also lands here, after which Resume does nothing and only
            // Start brings the workers back.
            _state = TaskManagerState.None;
        }

        public enum TaskManagerState
        {
            None,
            Paused,
            Running
        }
    }
}
