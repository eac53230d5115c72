/*
 * Implements ITasking with Task.Delay, so waits go through an interface that can be replaced.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TransportMobileClient.Utils
{
    public class Tasking : ITasking
    {
        public Task Delay(TimeSpan delay, CancellationToken cancel) => Task.Delay(delay, cancel);
    }
}
