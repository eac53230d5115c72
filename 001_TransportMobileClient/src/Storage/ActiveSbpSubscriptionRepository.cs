/*
 * Records which carriers have an active SBP subscription and for which phone number; the set is
 * replaced wholesale and queried by phone and carrier.
 */
using SQLite;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TransportMobileClient.Storage
{
    [Table("ActiveSbpSubscriptions")]
    public class ActiveSbpSubscription
    {
        /// <summary>
        /// CarrierId alone is the key, so each carrier has at most one row holding one phone
        /// number.
        /// </summary>
        [PrimaryKey]
        [NotNull]
        public int CarrierId { get; set; }
        [NotNull]
        public string PhoneNumber { get; set; }
    }

    public class ActiveSbpSubscriptionRepository : BaseRepository<ActiveSbpSubscription>
    {
        public ActiveSbpSubscriptionRepository(SqliteStorage storage) : base(storage)
        {
        }

        /// <summary>
        /// Uses the same replace-all pattern as the pass cache, deleting every row and inserting
        /// the new set in one transaction. Two entries with the same CarrierId break the key and
        /// roll the whole update back.
        /// </summary>
        public Task UpdateAll(IEnumerable<ActiveSbpSubscription>? subscriptions, CancellationToken cancel)
            => Db.RunInTransactionAsync(c =>
            {
                cancel.ThrowIfCancellationRequested();
                c.DeleteAll<ActiveSbpSubscription>();
                cancel.ThrowIfCancellationRequested();
                if (subscriptions is not null)
                {
                    c.InsertAll(subscriptions);
                }
            });

        /// <summary>
        /// Returns true only when a single row matches both the phone number and the carrier.
        /// </summary>
        public async Task<bool> HasSubscription(string phoneNumber, int carrierId) =>
            await Table()
            .FirstOrDefaultAsync(x => x.PhoneNumber == phoneNumber && x.CarrierId == carrierId) != null;

        public Task<int> Count(string phoneNumber) => Table()
            .CountAsync(x => x.PhoneNumber == phoneNumber);
    }
}
