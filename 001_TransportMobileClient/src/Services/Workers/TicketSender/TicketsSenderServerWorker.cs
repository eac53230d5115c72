/*
 * Runs the ticket sender iteration in a loop on the thread pool until it is stopped or the
 * iteration throws. A TicketAddedEvent cancels the iteration's ForceNext source, under a lock on
 * the iteration object. Start recreates that source before subscribing to the event. Stop cancels
 * both the loop token and ForceNext, awaits the loop and then drops the subscription.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers.TicketSender
{
    public class TicketsSenderServerWorker
    {
        private static readonly ILogger Log = Logs.Get<TicketsSenderServerWorker>();
        private readonly IEvents _events;
        private readonly ITasking _tasking;
        private readonly ITicketsSenderServerWorkerIteration _iteration;

        private Task _task;
        private CancellationTokenSource _cts;
        private IDisposable _ticketAddedSubscription;

        public TicketsSenderServerWorker(IEvents events, ITasking tasking, ITicketsSenderServerWorkerIteration iteration)
        {
            _events = events;
            _tasking = tasking;
            _iteration = iteration;
        }

        public Task Start()
        {
            // A loop that ended on an error is started again, without its old subscription.
            if (_task != null && !_task.IsCompleted) return _task;
            _ticketAddedSubscription?.Dispose();

            // The source is replaced before the subscription exists, so a new handler never
            // cancels a stale source.
            _iteration.RecreateForceNext();

            _ticketAddedSubscription = _events.Subscribe<TicketAddedEvent>(_ =>
            {
                Log.Debug("Получен запрос на форсированную отправку билета");
                lock (_iteration) _iteration.ForceNext?.Cancel();
            });

            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            return _task = Task.Run(() => Loop(_cts.Token));
        }

        public async Task Stop()
        {
            // Loop catches every exception, so awaiting _task here completes without rethrowing
            // the loop's failure.
            _cts.Cancel();
            lock (_iteration) _iteration.ForceNext?.Cancel();
            await _task;
            _task = null;
            _ticketAddedSubscription.Dispose();
            _ticketAddedSubscription = null;
            Log.Debug("! Фоновая отправка билетов завершена");
        }


        private async Task Loop(CancellationToken cancel)
        {
            try
            {
                // There is no delay in this loop; any pause between passes has to come from
                // Execute itself.
                while (!cancel.IsCancellationRequested)
                {
                    // Any exception from Execute, not only cancellation, ends the loop until the
                    // next Start.
                    await _iteration.Execute(cancel);
                }

                Log.Debug("Фоновая отправка билетов завершается");
            }
            catch (Exception e)
            {
                if (e is OperationCanceledException)
                {
                    Log.Debug("Фоновая отправка билетов завершается: отмена");
                }
                else
                {
                    Log.Error(e, "Фоновая отправка билетов завершается: ошибка");
                }
            }
        }
    }
}
