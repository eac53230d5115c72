/*
 * Runs one cancellable tariffs iteration. Unlike the other iteration interfaces, it has no
 * ForceNext.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TransportMobileClient.Services.Workers.Tariffs
{
    public interface ITariffsServerWorkerIteration
    {
        Task Execute(CancellationToken cancel);
    }
}
