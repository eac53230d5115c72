/*
 * Updates the cache with the actual active passes for a phone number; the update is cancellable.
 */
using System.Threading;
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.Services.Workers.ActivePasses
{
    public interface IActivePassesWorkerCache
    {
        Task Update(ActivePass[] actualPasses, string phoneNumber, CancellationToken cancel);
    }
}
