/*
 * Times a using-block: Start begins a stopwatch, and disposing the returned timer stops it and
 * hands the timer to the callback, which can then read ElapsedMs.
 */
using System;
using System.Diagnostics;

namespace TransportMobileClient.Utils
{
    public class ExecTimer : IDisposable
    {
        private readonly Stopwatch _stopwatch;
        private readonly Action<ExecTimer> _onStop;

        private ExecTimer(Action<ExecTimer> onStop)
        {
            _onStop = onStop;
            _stopwatch = Stopwatch.StartNew();
        }

        public long ElapsedMs => _stopwatch.ElapsedMilliseconds;

        public static ExecTimer Start(Action<ExecTimer> onStop) => new ExecTimer(onStop);

        public void Dispose()
        {
            // The stopwatch is stopped before the callback runs, so ElapsedMs stays at the final
            // duration.
            _stopwatch.Stop();
            _onStop(this);
        }
    }
}
