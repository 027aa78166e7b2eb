/*
 * Keeps string values in memory under a container name and key, each expiring a given number of
 * minutes after it is stored, by the local clock. Add, Get and Clear share one static lock with a
 * sweep timer. The static constructor starts that timer on first use of the class, and it deletes
 * expired items every 30 minutes. Get hides an expired item at once, before the sweep removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorteZa.Helpers
{
    public class CacheHelper
    {
        /// <summary>
        /// Shared by the sweep and every public method; it guards Repository and all containers.
        /// </summary>
        private static readonly object lockObject = new object();

        static CacheHelper()
        {
            Device.StartTimer(TimeSpan.FromMinutes(30), () =>
            {
                lock (lockObject)
                {
                    lock (lockObject)
                    {
                        List<CacheContainer> containers = Repository.Values.ToList();

                        for (int i = 0; i < containers.Count; i++)
                        {
                            CacheContainer container = containers[i];

                            // The expired keys are copied to a list first because a Dictionary
                            // cannot be modified while it is enumerated.
                            foreach (string key in container.CacheDictionary.Where(x => x.Value.ExpirationTime < DateTime.Now).Select(x => x.Key).ToList())
                            {
                                container.CacheDictionary.Remove(key);
                            }
                        }
                    }
                }

                // Returning true keeps the timer repeating.
                return true;
            });
        }

        private class CacheContainer
        {
            public string ContainerName;

            public readonly Dictionary<string, CacheItem> CacheDictionary = new Dictionary<string, CacheItem>();

        }

        private class CacheItem
        {
            public string Value;
            public DateTime ExpirationTime;
        }

        private static readonly Dictionary<string, CacheContainer> Repository = new Dictionary<string, CacheContainer>();

        /// <summary>
        /// Creates the container on first use and replaces any item already under key, so re-adding
        /// resets its expiry; min 5 at 12:00 gives an expiry of 12:05.
        /// </summary>
        public static void Add(string containerName, string key, string value, int min)
        {
            lock (lockObject)
            {
                CacheContainer container;

                if (Repository.ContainsKey(containerName))
                    container = Repository[containerName];
                else
                {
                    container = new CacheContainer { ContainerName = containerName };
                    Repository.Add(containerName, container);
                }
                CacheItem item = new CacheItem { ExpirationTime = DateTime.Now.AddMinutes(min), Value = value };

                if (container.CacheDictionary.ContainsKey(key))
                    container.CacheDictionary[key] = item;
                else
                    container.CacheDictionary.Add(key, item);
            }
        }

        public static string Get(string containerName, string key)
        {
            lock (lockObject)
            {
                if (!Repository.ContainsKey(containerName))
                    return null;

                CacheContainer container = Repository[containerName];

                if (!container.CacheDictionary.ContainsKey(key))
                    return null;

                CacheItem item = container.CacheDictionary[key];

                // Strict comparison: the item is still returned at its exact expiry instant.
                if (item.ExpirationTime < DateTime.Now)
                    return null;

                return item.Value;
            }
        }

        /// <summary>
        /// A missing container or key is a silent no-op, and an emptied container stays in
        /// Repository.
        /// </summary>
        public static void Clear(string containerName, string key)
        {
            lock (lockObject)
            {
                if (!Repository.ContainsKey(containerName))
                    return;

                CacheContainer container = Repository[containerName];

                if (!container.CacheDictionary.ContainsKey(key))
                    return;

                container.CacheDictionary.Remove(key);
            }
        }
    }
}
