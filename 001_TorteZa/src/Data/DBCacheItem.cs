using SQLite;
using System;

namespace TorteZa.Data
{
    /// <summary>
    /// One row of the local key/value cache (see TorteZaDatabase). Lifetime is in minutes: 60 for
    /// a cached profile, 200000 (about 139 days) for the session, and 2147483646 for the search
    /// model, which still ends inside DateTime's range.
    /// </summary>
    public class DBCacheItem
    {
        /// <summary>
        /// For SQLite, which creates the rows it reads.
        /// </summary>
        public DBCacheItem()
        {
        }

        public DBCacheItem(string key, string item, string category, int lifetime, bool flag)
        {
            Key = GetKey(key, category, flag);
            Item = item;
            Category = category;
            Lifetime = lifetime;
            CreationTime = DateTime.UtcNow;
        }

        [PrimaryKey]
        public string Key { get; set; }

        /// <summary>
        /// Stored payload: a ticket, an id or a JSON text.
        /// </summary>
        public string Item { get; set; }

        /// <summary>
        /// "dct" or "uct" (cached profile). Kept beside the key, not in it.
        /// </summary>
        public string Category { get; set; }

        public int Lifetime { get; set; }

        public DateTime CreationTime { get; set; }

        /// <summary>
        /// True until Lifetime minutes have passed since the row was written.
        /// </summary>
        [Ignore]
        public bool IsValid
        {
            get { return CreationTime.AddMinutes(Lifetime) > DateTime.UtcNow; }
        }

        /// <summary>
        /// Returns the stored key, which is the key itself: the profile is written as "uct" under
        /// its raw key and removed by it, but looked up through GetKey(…, "dct", false), and all
        /// three must meet. The flag's meaning can't be told from the callers (always false); it
        /// has no effect.
        /// </summary>
        public static string GetKey(string key, string category, bool flag)
        {
            return key;
        }
    }
}
