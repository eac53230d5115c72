// Stand-in for the Android head's main (UI) thread: one thread with a SynchronizationContext that runs everything
// the phone's UI thread runs here (the app's start, commands of the text screen, timers, animations, awaits).
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidHost
{
    public sealed class UiThread : IDisposable
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private int _running;
        private long _lastBusyTicks = Environment.TickCount64;

        public UiThread()
        {
            _thread = new Thread(Loop) { Name = "UI thread", IsBackground = true };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>True while the queue is empty and nothing ran for the given time.</summary>
        public bool IsIdleFor(TimeSpan time) =>
            _queue.Count == 0 && Volatile.Read(ref _running) == 0
            && Environment.TickCount64 - Interlocked.Read(ref _lastBusyTicks) >= time.TotalMilliseconds;

        public void Post(Action action)
        {
            if (!_queue.IsAddingCompleted)
                _queue.Add(action);
        }

        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent) return function();
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { completion.SetResult(function()); }
                catch (Exception e) { completion.SetException(e); }
            });
            return completion.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref _running, 1);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // On the phone an exception escaping to the UI loop ends the app; here it is printed and the
                    // loop goes on, so the run can be read to its end.
                    Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                }
                finally
                {
                    Interlocked.Exchange(ref _lastBusyTicks, Environment.TickCount64);
                    Interlocked.Exchange(ref _running, 0);
                }
            }
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
            if (!IsCurrent) _thread.Join(TimeSpan.FromSeconds(5));
        }

        private sealed class UiSynchronizationContext : SynchronizationContext
        {
            private readonly UiThread _ui;

            public UiSynchronizationContext(UiThread ui) => _ui = ui;

            public override void Post(SendOrPostCallback callback, object? state) => _ui.Post(() => callback(state));

            public override void Send(SendOrPostCallback callback, object? state) => _ui.Invoke(() => callback(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
