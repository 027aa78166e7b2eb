/*
 * Keeps one cache object per signed-in user. Instance compares the stored user id with
 * DAL.UserDAL.CurrentUserId on every read and replaces the whole object on a mismatch, which drops
 * every list at once. Each list property pairs a backing field with a load timestamp: the setter
 * stores the list and stamps DateTime.Now, and the getter returns null once more than five minutes
 * have passed. Callers therefore treat null as a signal to fetch again.
 */
using System;
using System.Collections.Generic;
using TorteZa.Models;

namespace TorteZa
{
    /// <summary>
    /// Cache of the signed-in user's fetched lists, one per list screen, each expiring five
    /// minutes after it was last set; another user signed in starts with none.
    /// </summary>
    public class AppDataContext
    {
        /// <summary>
        /// Lazy singleton without locking: two threads reading Instance at first use can each
        /// create an instance, and only one is kept.
        /// </summary>
        private static AppDataContext instance = null;
        /// <summary>
        /// Holds the id the instance was built for; Instance compares it with the current id on
        /// each access.
        /// </summary>
        private int userId;

        private AppDataContext()
        {
        }
        
        public static AppDataContext Instance
        {
            get
            {
                // Example: lists are cached while user 7 is signed in, then user 9 signs in. The
                // next read sees 7 != 9 and builds an empty instance. Signing back in as 7 does
                // not bring back the old lists.
                if(instance == null || instance.userId != DAL.UserDAL.CurrentUserId)
                {
                    instance = new AppDataContext() { userId = DAL.UserDAL.CurrentUserId };
                }
                return instance;
            }

        }

        private List<UserV1> favoriteUsers = null;
        private List<UserV1> intersectionsUsers = null;
        private List<UserV1> beautifulUsers = null;
        private List<UserV1> popularUsers = null;
        private List<UserV1> onlineUsers = null;
        private List<UserV1> searchUsers = null;
        private List<UserV1> seenUsers = null;
        private List<UserV1> visitorsUsers = null;

        /// <summary>
        /// MinValue makes the elapsed time enormous, so every getter returns null until its setter
        /// has run once.
        /// </summary>
        private DateTime lastFavoriteUsersLoaded = DateTime.MinValue;
        private DateTime lastIntersectionsUsersLoaded = DateTime.MinValue;
        private DateTime lastBeautifulUsersLoaded = DateTime.MinValue;
        private DateTime lastPopularUsersLoaded = DateTime.MinValue;
        private DateTime lastOnlineUsersLoaded = DateTime.MinValue;
        private DateTime lastSearchUsersLoaded = DateTime.MinValue;
        private DateTime lastSeenUsersLoaded = DateTime.MinValue;
        private DateTime lastVisitorUsersLoaded = DateTime.MinValue;

        public List<UserV1> FavoriteUsers {
            get
            {
                // Trace: a list set at 12:00:00 is returned at 12:04:59 (4.98 minutes) and is null
                // at 12:05:01 (5.02 minutes). At exactly 5.0 minutes the list is still returned,
                // because the test is strictly greater. DateTime.Now is local time, so moving the
                // clock back keeps an old list alive longer.
                if(DateTime.Now.Subtract(lastFavoriteUsersLoaded).TotalMinutes > 5)
                {
                    // The expired list is not cleared here; the field keeps it until the next set.
                    return null;
                }
                else
                {
                    // The caller receives the cached reference itself, so edits to it change the
                    // cache without resetting the timer.
                    return favoriteUsers;
                }
            }
            set
            {
                favoriteUsers = value;
                // Any assignment restarts the five minutes, including assigning null or the same
                // list again.
                lastFavoriteUsersLoaded = DateTime.Now;
            }
        }

        public List<UserV1> IntersectionsUsers
        {
            get
            {
                if (DateTime.Now.Subtract(lastIntersectionsUsersLoaded).TotalMinutes > 5)
                {
                    return null;
                }
                else
                {
                    return intersectionsUsers;
                }
            }
            set
            {
                intersectionsUsers = value;
                lastIntersectionsUsersLoaded = DateTime.Now;
            }
        }

        public List<UserV1> BeautifulUsers
        {
            get
            {
                if (DateTime.Now.Subtract(lastBeautifulUsersLoaded).TotalMinutes > 5)
                {
                    return null;
                }
                else
                {
                    return beautifulUsers;
                }
            }
            set
            {
                beautifulUsers = value;
                lastBeautifulUsersLoaded = DateTime.Now;
            }
        }

        public List<UserV1> PopularUsers
        {
            get
            {
                if (DateTime.Now.Subtract(lastPopularUsersLoaded).TotalMinutes > 5)
                {
                    return null;
                }
                else
                {
                    return popularUsers;
                }
            }
            set
            {
                popularUsers = value;
                lastPopularUsersLoaded = DateTime.Now;
            }
        }

        /// <summary>
        /// Uses the same five-minute rule as FavoriteUsers, with its own timestamp, so each list
        /// expires independently.
        /// </summary>
        public List<UserV1> OnlineUsers
        {
            get
            {
                if (DateTime.Now.Subtract(lastOnlineUsersLoaded).TotalMinutes > 5)
                {
                    return null;
                }
                else
                {
                    return onlineUsers;
                }
            }
            set
            {
                onlineUsers = value;
                lastOnlineUsersLoaded = DateTime.Now;
            }
        }
        public List<UserV1> SearchUsers
        {
            get
            {
                if (DateTime.Now.Subtract(lastSearchUsersLoaded).TotalMinutes > 5)
                {
                    return null;
                }
                else
                {
                    return searchUsers;
                }
            }
            set
            {
                searchUsers = value;
                lastSearchUsersLoaded = DateTime.Now;
            }
        }
        public List<UserV1> SeenUsers
        {
            get
            {
                if (DateTime.Now.Subtract(lastSeenUsersLoaded).TotalMinutes > 5)
                {
                    return null;
                }
                else
                {
                    return seenUsers;
                }
            }
            set
            {
                seenUsers = value;
                lastSeenUsersLoaded = DateTime.Now;
            }
        }

        /// <summary>
        /// Reads and writes visitorsUsers and lastVisitorUsersLoaded, the same strict five-minute
        /// test as the other lists.
        /// </summary>
        public List<UserV1> VisitorUsers
        {
            get
            {
                if (DateTime.Now.Subtract(lastVisitorUsersLoaded).TotalMinutes > 5)
                {
                    return null;
                }
                else
                {
                    return visitorsUsers;
                }
            }
            set
            {
                visitorsUsers = value;
                lastVisitorUsersLoaded = DateTime.Now;
            }
        }


    }
}
