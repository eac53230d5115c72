using SQLite;

namespace TransportMobileClient.Storage
{
    public static class SQLiteConnectionsExtensions
    {
        /// <summary>
        /// Counts rows in sqlite_master whose type is index and whose name matches; true when there
        /// is at least one.
        /// </summary>
        public static bool IndexExists(this SQLiteConnection connection, string indexName)
        {
            return connection
                .ExecuteScalar<int>("SELECT COUNT(*) " +
                                    "FROM sqlite_master " +
                                    "WHERE type=\"index\" AND name=?", indexName) > 0;

        }

        public static void SetDbVersion(this SQLiteConnection connection, int version)
        {
            connection.Execute($"PRAGMA user_version = {version};");
        }

        public static int GetDbVersion(this SQLiteConnection connection)
        {
            // user_version is zero for a database that has never had it set.
            return connection.ExecuteScalar<int>("PRAGMA user_version;");
        }

        public static bool TableExists(this SQLiteConnection connection, string tableName)
        {
            var result = connection.ExecuteScalar<long>("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=?", tableName);
            return result > 0;
        }
    }
}
