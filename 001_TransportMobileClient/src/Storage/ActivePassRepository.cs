/*
 * Reads cached passes back per phone number and replaces the whole cached set with the latest one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TransportMobileClient.Storage
{
    public class ActivePassRepository : BaseRepository<ActivePass>
    {
        public ActivePassRepository(SqliteStorage storage) : base(storage)
        {
        }

        /// <summary>
        /// Clears the table for every phone, then inserts the given passes, all in one transaction.
        /// A cancel or failure after the delete rolls back and keeps the old rows, and a null
        /// collection just leaves the table empty.
        /// </summary>
        public Task UpdateAll(IEnumerable<ActivePass>? passes, CancellationToken cancel)
            => Db.RunInTransactionAsync(c =>
            {
                cancel.ThrowIfCancellationRequested();
                c.DeleteAll<ActivePass>();
                cancel.ThrowIfCancellationRequested();
                if (passes is not null)
                {
                    c.InsertAll(passes);
                }
            });

        public Task<List<ActivePass>> ByPhone(string phoneNumber) =>
            Table()
            .Where(x => x.PhoneNumber == phoneNumber)
            .OrderBy(x => x.LastStatusDateTime)
            .ToListAsync();

        public Task<int> Count(string phoneNumber) => Table()
            .CountAsync(x => x.PhoneNumber == phoneNumber);

        /// <summary>
        /// Two intervals overlap when each starts before the other ends. A pass added on day 10 and
        /// ending on day 40 matches the range 30 to 60, while a pass ending exactly at startDate
        /// does not.
        /// </summary>
        public async Task<ActivePass?> GetOverlappingPassOrNull(DateTimeOffset startDate, DateTimeOffset endDate) =>
            await Table()
            .FirstOrDefaultAsync(x => x.EndDateTime != null && x.DateAdded < endDate && x.EndDateTime > startDate);
    }
}
