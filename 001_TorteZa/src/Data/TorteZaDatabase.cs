using SQLite;

namespace TorteZa.Data
{
    /// <summary>
    /// Local key/value cache of DBCacheItem rows. The instance only sets up the connection; the
    /// static members share it under one lock, because the DAL callbacks run on pool threads.
    /// </summary>
    public class TorteZaDatabase
    {
        static readonly object lockObject = new object();

        static SQLiteConnection connection;

        /// <summary>
        /// Keeps the connection for all later calls and creates the cache table if it is missing.
        /// </summary>
        public TorteZaDatabase(SQLiteConnection conn)
        {
            lock (lockObject)
            {
                connection = conn;
                connection.CreateTable<DBCacheItem>();
            }
        }

        /// <summary>
        /// Returns the row stored under key, expired or not, or null.
        /// </summary>
        public static DBCacheItem GetItem(string key)
        {
            lock (lockObject)
            {
                return connection.Find<DBCacheItem>(key);
            }
        }

        /// <summary>
        /// Stores the row, replacing any row with the same key.
        /// </summary>
        public static void AddItem(DBCacheItem item)
        {
            lock (lockObject)
            {
                connection.InsertOrReplace(item);
            }
        }

        public static void RemoveItem(string key)
        {
            lock (lockObject)
            {
                connection.Delete<DBCacheItem>(key);
            }
        }
    }
}
