/*
 * Makes IMyTimer instances on System.Threading.Timer: InBackground runs the callback on a
 * thread-pool thread, InUi posts it to the main thread instead.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace TransportMobileClient.Utils
{
    public class MyTimerFactory : IMyTimerFactory
    {
        public IMyTimer InBackground(Action callback) => new MyTimer(callback);

        public IMyTimer InUi(Action callback) => new MyTimer(() => Device.BeginInvokeOnMainThread(callback));

        /// <summary>
        /// Each ExecuteAfter/ExecuteEvery call replaces the previous schedule.
        /// </summary>
        private class MyTimer : IMyTimer
        {
            private readonly Timer _timer;

            public MyTimer(Action callback)
            {
                // Both due time and period are infinite, so the timer is created stopped and fires
                // only after ExecuteAfter or ExecuteEvery.
                _timer = new Timer(_ => callback(), null, Timeout.Infinite, Timeout.Infinite);
            }

            public void ExecuteAfter(TimeSpan after) => _timer.Change(after, Timeout.InfiniteTimeSpan);

            /// <summary>
            /// Without firstDelay the first run comes one full period after the call, e.g. 30 s for
            /// a 30 s period.
            /// </summary>
            public void ExecuteEvery(TimeSpan period, TimeSpan? firstDelay = null) => _timer.Change(firstDelay ?? period, period);

            public void Stop() => _timer.Change(Timeout.Infinite, Timeout.Infinite);

            public void Dispose() => _timer.Dispose();
        }
    }
}
