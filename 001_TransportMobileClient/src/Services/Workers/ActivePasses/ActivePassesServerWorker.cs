/*
 * Runs the active-pass refresh as a single background loop with start and stop. Start gives the
 * iteration a fresh ForceNext source and subscribes so that each ForceActivePassesUpdate event
 * cancels it. It then runs Loop on the thread pool under its own token. Loop waits up to 7 seconds
 * first, less if an update is forced, and then calls the iteration's Execute until the token is
 * cancelled; Execute does the pause between rounds. Stop cancels both sources, awaits the loop and
 * drops the subscription, so Stop expects Start to have run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using TransportMobileClient.Events;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers.ActivePasses
{
    public class ActivePassesServerWorker
    {
        private static readonly ILogger Log = Logs.Get<ActivePassesServerWorker>();
        private readonly IEvents _events;
        private readonly ITasking _tasking;
        private readonly IActivePassesWorkerIteration _iteration;
        private Task _task;
        private CancellationTokenSource _cts;
        private IDisposable _forceUpdateSubscription;

        public ActivePassesServerWorker(IEvents events, ITasking tasking, IActivePassesWorkerIteration iteration)
        {
            _events = events;
            _tasking = tasking;
            _iteration = iteration;
        }

        public Task Start()
        {
            // A repeated Start while the loop is running returns the running task rather than
            // launching a second loop.
            if (_task != null)
                return _task;
            _iteration.RecreateForceNext();
            _forceUpdateSubscription = _events.Subscribe<ForceActivePassesUpdate>(_ =>
            {
                Log.Debug("Получен запрос на форсированное обновление активных проездных");
                lock (_iteration) _iteration.ForceNext?.Cancel();
            });
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            return _task = Task.Run(() => Loop(_cts.Token));
        }

        public async Task Stop()
        {
            _cts.Cancel();
            // Pauses wait only on ForceNext, so cancelling it too lets Stop finish without sitting
            // out a pending pause.
            lock (_iteration) _iteration.ForceNext?.Cancel();
            await _task;
            _task = null;
            _forceUpdateSubscription.Dispose();
            _forceUpdateSubscription = null;
            Log.Debug("! Фоновое обновление активных проездных завершено");
        }

        private async Task Loop(CancellationToken cancel)
        {
            try
            {
                await WaitBeforeLoop(cancel);
                while (!cancel.IsCancellationRequested)
                    await _iteration.Execute(cancel);
                Log.Debug("Фоновое обновление активных проездных завершается");
            }
            catch (Exception e)
            {
                // Cancellation ends the loop with a debug message; any other exception is logged
                // as an error and also ends the loop.
                if (e is OperationCanceledException)
                {
                    Log.Debug("Фоновое обновление активных проездных завершается: отмена");
                    return;
                }

                Log.Error(e, "Фоновое обновление активных проездных завершается: ошибка");
            }
        }

        private async Task WaitBeforeLoop(CancellationToken cancel)
        {
            try
            {
                await _tasking.Delay(TimeSpan.FromSeconds(7), _iteration.ForceNext.Token);
            }
            catch (OperationCanceledException)
            {
                // Only the loop's own cancellation is rethrown; a forced update just cuts the
                // first wait short.
                if (cancel.IsCancellationRequested)
                    throw;
                // A forced start leaves the source cancelled; a fresh one keeps the first wait.
                _iteration.RecreateForceNext();
            }
        }
    }
}
