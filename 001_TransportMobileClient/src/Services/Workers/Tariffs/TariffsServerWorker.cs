/*
 * Runs tariff-version checking on a background task. Start launches Loop once, and Stop cancels
 * that task and waits for it. Loop calls the iteration's Execute back to back, so Execute must do
 * its own waiting between passes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers.Tariffs
{
    public class TariffsServerWorker
    {
        private static readonly ILogger Log = Logs.Get<TariffsServerWorker>();

        private readonly ITariffsServerWorkerIteration _iteration;
        private readonly ITasking _tasking;

        private CancellationTokenSource _cts;
        private Task _task;

        public TariffsServerWorker(ITasking tasking, ITariffsServerWorkerIteration iteration)
        {
            _tasking = tasking;
            _iteration = iteration;
        }

        public Task Start()
        {
            // A second Start while the task is still set returns the running task instead of
            // starting another loop.
            if (_task != null) return _task;

            _cts = new CancellationTokenSource();
            return _task = Task.Run(() => Loop(_cts.Token));
        }

        public async Task Stop()
        {
            _cts.Cancel();
            await _task;
            // Clearing the task lets a later Start create a new token source and loop. The awaited
            // task does not throw here because Loop catches every exception.
            _task = null;
            Log.Debug("! Фоновая проверка версии тарифов завершена");
        }

        private async Task Loop(CancellationToken cancel)
        {
            // дадим программе немного подвигаться, прежде чем начинать отправлять тяжёлые запросы
            try
            {
                await _tasking.Delay(TimeSpan.FromSeconds(10), cancel);

                while (!cancel.IsCancellationRequested)
                {
                    await _iteration.Execute(cancel);
                }

                Log.Debug("Фоновая проверка версии тарифов завершается");
            }
            catch (Exception e)
            {
                if (e is OperationCanceledException)
                {
                    Log.Debug("Фоновая проверка версии тарифов завершается: отмена");
                    return;
                }

                // Any other failure ends the loop for good, and nothing restarts it until Stop and
                // Start are called again.
                Log.Error(e, "Фоновая проверка версии тарифов завершается: ошибка");
            }
        }
    }
}
