/*
 * The factory creates timers whose callback runs in the background or on the UI. A timer runs once
 * after a delay or repeatedly; firstDelay defaults to null.
 */
using System;

namespace TransportMobileClient.Utils
{
    public interface IMyTimerFactory
    {
        IMyTimer InBackground(Action callback);
        IMyTimer InUi(Action callback);
    }
    
    public interface IMyTimer : IDisposable
    {
        void ExecuteAfter(TimeSpan after);
        void ExecuteEvery(TimeSpan period, TimeSpan? firstDelay = null);
        void Stop();
    }
}
