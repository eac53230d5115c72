/*
 * Turns start, stop, pause and resume requests into queued commands and applies them one at a time
 * to the wrapped IBackgroundServerWorker. The public methods only enqueue a command and return at
 * once. A single loop, started in the constructor, takes the commands in order and awaits each
 * Stop or Pause before taking the next, so commands never overlap.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using TransportMobileClient.Services.Workers.Tariffs;
using TransportMobileClient.Services.Workers.TicketSender;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers
{
    public class BackgroundTaskManagerActor : IBackgroundTaskManagerActor
    {
        private static readonly ILogger Log = Logs.Get<BackgroundTaskManagerActor>();
        private readonly IBackgroundServerWorker _backgroundTaskManager;
        /// <summary>
        /// Unbounded queue: Add never blocks, so callers can post commands from any thread.
        /// </summary>
        private readonly BlockingCollection<Event> _eventQueue = new BlockingCollection<Event>();

        public BackgroundTaskManagerActor(IBackgroundServerWorker backgroundTaskManager)
        {
            _backgroundTaskManager = backgroundTaskManager;
            // The loop has no exit path and keeps running for the whole lifetime of the object.
            Task.Run(Loop);
        }

        async Task Loop()
        {
            while (true)
            {
                Log.Debug("Before take");
                // Take blocks a thread-pool thread while the queue is empty.
                var ev = _eventQueue.Take();

                Log.Debug($"After take: {ev}");

                switch (ev)
                {
                    case Event.Start:
                        _backgroundTaskManager.Start();
                        break;
                    case Event.Stop:
                        // Awaited here, so a Start queued behind a Stop only runs once every
                        // worker has finished.
                        await _backgroundTaskManager.Stop();
                        break;
                    case Event.Resume:
                        _backgroundTaskManager.Resume();
                        break;
                    case Event.Pause:
                        await _backgroundTaskManager.Pause();
                        break;
                    default:
                        // Unreachable for the four enum values that the public methods enqueue.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public void Start()
        {
            _eventQueue.Add(Event.Start);
        }

        public void Stop()
        {
            _eventQueue.Add(Event.Stop);
        }

        public void Pause()
        {
            _eventQueue.Add(Event.Pause);
        }

        public void Resume()
        {
            _eventQueue.Add(Event.Resume);
        }

        private enum Event
        {
            Start,
            Stop,
            Pause,
            Resume
        }
    }
}
