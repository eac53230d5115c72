/*
 * Creates a sqlite-net async connection, applies migrations before handing it out, and keeps it as
 * the single connection that callers share until CloseAsync.
 */
using System;
using System.Threading.Tasks;
using SQLite;

namespace TransportMobileClient.Storage
{
    public class SqliteStorage
    {
        private SqliteStorage(SQLiteAsyncConnection connection)
        {
            Db = connection;
        }

        public static async Task<SqliteStorage> OpenAt(string path, bool trace)
        {
            // DateTime columns are stored as ticks.
            var connection = new SQLiteAsyncConnection(path, storeDateTimeAsTicks: true);
            try
            {
                connection.Trace = trace;
                await Migrations.Apply(connection).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // If migrations fail, the connection is closed before rethrowing, so a failed open
                // does not leave a connection open.
                await connection.CloseAsync().ConfigureAwait(false);
                throw;
            }

            return new SqliteStorage(connection);
        }

        public static Task<SqliteStorage> OpenInMemory(bool trace = true)
        {
            // ":memory:" gives a new empty database that exists only for this connection; tracing
            // is on by default.
            return OpenAt(":memory:", trace);
        }

        public SQLiteAsyncConnection Db { get; }

        public Task CloseAsync()
        {
            return Db.CloseAsync();
        }
    }
}
