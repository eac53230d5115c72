/*
 * Stores string settings by key with typed reads on top, and tracks the version of the loaded
 * tariffs file under one fixed key.
 */
using Prism;
using SQLite;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TransportMobileClient.Storage
{
    [Table("KeyValues")]
    public class KeyValue
    {
        public const string TariffsFileVersion = "TariffsFileVersion";

        [PrimaryKey, NotNull]
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class KeyValueRepository : BaseRepository<KeyValue>
    {
        public KeyValueRepository(SqliteStorage storage) : base(storage)
        {
        }

        /// <summary>
        /// Returns null both when the key is missing and when its stored Value is null.
        /// </summary>
        public async Task<string?> GetValue(string key) =>
            (await Table()
            .Where(x => x.Key == key)
            .FirstOrDefaultAsync())
            ?.Value;

        /// <summary>
        /// A missing or unparsable value gives defaultValue; for example, a stored "abc" returns 0
        /// when the default is left at 0.
        /// </summary>
        public async Task<int> GetInt(string key, int defaultValue = 0)
        {
            var str = await GetValue(key);
            if (str == null)
            {
                return defaultValue;
            }
            return int.TryParse(str, out var val) ? val : defaultValue;
        }

        /// <summary>
        /// Takes a synchronous connection so the version can be written inside a RunInTransaction
        /// callback alongside other writes, sharing their commit or rollback.
        /// </summary>
        public static void UpdateTariffsVersion(SQLiteConnection c, int newTariffsVersion, CancellationToken cancel)
        {
            cancel.ThrowIfCancellationRequested();
            c.InsertOrReplace(new KeyValue { Key = KeyValue.TariffsFileVersion, Value = newTariffsVersion.ToString() });
        }

        public Task SetTariffsVersion(int newTariffsVersion)
            => Db.InsertOrReplaceAsync(new KeyValue { Key = KeyValue.TariffsFileVersion, Value = newTariffsVersion.ToString() });

        /// <summary>
        /// A result of -1 means no version is stored, and AreTariffsLoaded relies on that, so
        /// storing -1 would also read as not loaded.
        /// </summary>
        public Task<int> GetTariffsVersion()
            => GetInt(KeyValue.TariffsFileVersion, -1);
    }

    public static class KeyValueRepositoryExtensions
    {
        public static async Task<bool> AreTariffsLoaded(this KeyValueRepository rep) =>
            (await rep.GetTariffsVersion()) != -1;
    }
}
