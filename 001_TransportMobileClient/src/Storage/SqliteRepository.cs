/*
 * Groups one repository per table over a shared SqliteStorage connection and replaces the whole
 * tariff set (routes, passes with their route links, and the tariffs version) in a single
 * transaction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TransportMobileClient.Storage
{
    public class SqliteRepository
    {
        private readonly SqliteStorage _storage;
        /// <summary>
        /// Read from storage on every use; SqliteStorage owns the connection and closes it.
        /// </summary>
        private SQLite.SQLiteAsyncConnection Db => _storage.Db;

        public SqliteRepository(SqliteStorage storage, IApp app)
        {
            _storage = storage;
            KeyValues = new KeyValueRepository(storage);
            // The app version lets Routes hide routes that need a newer app.
            Routes = new RouteRepository(storage, app.Version);
            Passes = new PassRepository(storage);
            ActivePasses = new ActivePassRepository(storage);
            ActiveSbpSubscriptions = new ActiveSbpSubscriptionRepository(storage);
            Tickets = new TicketRepository(storage);
            Replenishments = new ReplenishmentRepository(storage);
        }

        public KeyValueRepository KeyValues { get; }
        public RouteRepository Routes { get; }
        public PassRepository Passes { get; }
        public ActivePassRepository ActivePasses { get; }
        public ActiveSbpSubscriptionRepository ActiveSbpSubscriptions { get; }
        public TicketRepository Tickets { get; }
        public ReplenishmentRepository Replenishments { get; }

        public Task UpdateTariffs(Tariffs tariffs, CancellationToken cancel)
        {
            // All three steps share one transaction, so a cancellation or error in any step rolls
            // back, and the stored routes, passes and version stay consistent.
            return Db.RunInTransactionAsync(c =>
            {
                RouteRepository.UpdateAll(c, tariffs.Routes, cancel);
                PassRepository.UpdateAll(c, tariffs.Passes, tariffs.PassRouteLinks, cancel);
                KeyValueRepository.UpdateTariffsVersion(c, tariffs.Version, cancel);
            });
        }
    }
}
