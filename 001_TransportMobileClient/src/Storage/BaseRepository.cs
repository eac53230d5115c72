/*
 * Gives each table repository shared insert, update, count and delete calls over the connection
 * held by SqliteStorage, and exposes Table() so subclasses can build their own queries.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TransportMobileClient.Storage
{
    /// <summary>
    /// The new() constraint is needed because sqlite-net creates instances of T when it reads rows.
    /// </summary>
    public abstract class BaseRepository<T> where T : new()
    {
        private readonly SqliteStorage _storage;

        protected SQLiteAsyncConnection Db => _storage.Db;

        protected BaseRepository(SqliteStorage storage)
        {
            _storage = storage;
        }

        public Task<int> Count() => Db.Table<T>().CountAsync();

        /// <summary>
        /// Counts with raw SQL into a long and takes the table name from the sqlite-net mapping of
        /// T, whereas Count returns an int.
        /// </summary>
        public async Task<long> CountLong()
        {
            TableMapping tableMap = await Db.GetMappingAsync<T>();
            return await Db.ExecuteScalarAsync<long>($"SELECT Count(1) FROM {tableMap.TableName}");
        }

        public Task<int> Add(T entity) => Db.InsertAsync(entity!);

        public Task<int> AddRange(IEnumerable<T> entities) => Db.InsertAllAsync(entities);

        public Task<int> AddRange(params T[] entities) => Db.InsertAllAsync(entities);

        /// <summary>
        /// Rows whose primary key already exists are overwritten. All the writes share one
        /// transaction, so if any of them fails, none are kept.
        /// </summary>
        public Task AddOrReplaceRange(IEnumerable<T> entities)
            => Db.RunInTransactionAsync(
                c =>
                {
                    foreach (var e in entities)
                    {
                        c.InsertOrReplace(e!);
                    }
                });

        public Task Update(T entity) => Db.UpdateAsync(entity!);

        public Task DeleteAll() => Db.DeleteAllAsync<T>();

        protected AsyncTableQuery<T> Table() => Db.Table<T>();
    }
}
