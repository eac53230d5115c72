/*
 * Saves freshly fetched active passes for a phone number after merging in ride counts from the
 * copies already stored. Update loads the stored passes for that phone into a map keyed by Id.
 * Where a pass has a RemainingTravelCount on both sides, it lowers the new count to the stored
 * one. It then writes every new pass through the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.Services.Workers.ActivePasses
{
    internal class ActivePassesWorkerCache : IActivePassesWorkerCache
    {
        private readonly SqliteRepository _rep;

        public ActivePassesWorkerCache(SqliteRepository rep)
        {
            _rep = rep;
        }

        public async Task Update(ActivePass[] actualPasses, string phoneNumber, CancellationToken cancel)
        {
            var oldPassesMap = await GetOldActivePassesMap(phoneNumber, cancel);
            UpdateActualPassesFromOldPasses(actualPasses, oldPassesMap);
            await SaveActualPasses(actualPasses, cancel);
        }

        private async Task<Dictionary<int, ActivePass>> GetOldActivePassesMap(string phoneNumber, CancellationToken cancel)
        {
            var oldPassesMap = (await _rep.ActivePasses.ByPhone(phoneNumber)).ToDictionary(x => x.Id);
            // The repository read takes no token, so cancellation is checked once it returns.
            cancel.ThrowIfCancellationRequested();
            return oldPassesMap;
        }

        private static void UpdateActualPassesFromOldPasses(IEnumerable<ActivePass> actualPasses, IReadOnlyDictionary<int, ActivePass> oldPassesMap)
        {
            // With nothing stored there is nothing to merge, and server values are saved
            // unchanged.
            if (oldPassesMap.Count == 0)
                return;
            foreach (var newPass in actualPasses)
            {
                var oldPass = oldPassesMap.TryGetValue(newPass.Id, out var found) ? found : null;
                if (oldPass == null)
                    continue;
                // The smaller count wins, so a stored 3 and a server 5 save as 3; if either side
                // is null, or the Id is new, the server value stands.
                if (oldPass.RemainingTravelCount != null && newPass.RemainingTravelCount != null)
                    newPass.RemainingTravelCount = Math.Min(oldPass.RemainingTravelCount.Value, newPass.RemainingTravelCount.Value);
            }
        }

        private Task SaveActualPasses(IEnumerable<ActivePass> actualPasses, CancellationToken cancel)
        {
            return _rep.ActivePasses.UpdateAll(actualPasses, cancel);
        }
    }
}
