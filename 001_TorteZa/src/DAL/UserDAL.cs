using Newtonsoft.Json.Linq;
using Plugin.Toasts;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TorteZa.Data;
using Xamarin.Forms;
using PushNotification.Plugin;
using TorteZa.Helpers;

namespace TorteZa.DAL
{
    public static class UserDAL
    {
        /// <summary>
        /// Cached registration date of the signed-in member. DateTime.MinValue means "not parsed
        /// yet", so CurrentUserRegDate parses it at most once per process.
        /// </summary>
        static DateTime currentUserRegDate = DateTime.MinValue;

        /// <summary>
        /// Time of the last finished background refresh of CurrentUser. Together with
        /// IsLastCurrentUserUpdating it limits refreshes to one at a time and at most about one a
        /// minute.
        /// </summary>
        static DateTime LastCurrentUserUpdateTime = DateTime.MinValue;

        /// <summary>
        /// Адрес сервера c методами для пользователей
        /// </summary>
        const string UrlBase = "https://app.example/restuser/{0}";

        /// <summary>
        /// In-memory copy of the signed-in member's profile. Login and registration fill it
        /// directly. Otherwise the CurrentUser getter fills it from the local database cache or the
        /// server.
        /// </summary>
        static JObject _currentUser;
        /// <summary>
        /// Signed-in member id. 0 means not yet read or not signed in; the CurrentUserId getter
        /// then tries the local database.
        /// </summary>
        static int _currentUserId;
        /// <summary>
        /// Set while a background refresh of CurrentUser is running, so the getter does not start a
        /// second one.
        /// </summary>
        static bool IsLastCurrentUserUpdating;

        /// <summary>
        /// Profile of the signed-in member as JSON. The getter first uses the in-memory copy, then
        /// the local cache, and finally the server. Whenever it returns a copy it already had, it
        /// may also start a refresh in the background. It returns null when no member id is known
        /// or every server attempt fails.
        /// </summary>
        public static JObject CurrentUser
        {
            get
            {
                // True when a profile copy is already at hand, so only a background refresh is
                // needed instead of a blocking fetch.
                var isUserUpdating = false;
                if (_currentUser == null)
                {
                    // Without a signed-in id there is nothing to load, and the getter returns
                    // null.
                    if (CurrentUserId > 0)
                    {
                        var userCacheItem =
                            TorteZaDatabase.GetItem(DBCacheItem.GetKey("cik-user" + CurrentUserId, "dct", false));
                        // Only an unexpired cache entry is used. A corrupt entry that fails to
                        // parse falls through to the blocking server fetch below.
                        if (userCacheItem != null && userCacheItem.IsValid)
                        {
                            try
                            {
                                _currentUser = JObject.Parse(userCacheItem.Item);
                                isUserUpdating = true;
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // No usable copy exists, so the profile is fetched synchronously. The
                        // caller's thread blocks until the server answers or all attempts fail.
                        if (!isUserUpdating)
                        {
                            // Up to 10 tries, each with a 30-second timeout passed to the request.
                            // In the worst case the getter blocks for several minutes.
                            var attempts = 10;
                            while (attempts > 0)
                            {
                                attempts--;
                                try
                                {
                                    // Task.Run with ConfigureAwait(false) keeps the awaited
                                    // request off the caller's synchronization context. That lets
                                    // Wait() below block without waiting on the very thread it
                                    // holds.
                                    var user = Task.Run(async () => await UserDAL.GetUserByIdJSON(CurrentUserId, 30).ConfigureAwait(false));
                                    user.Wait();
                                    Task.Delay(300);
                                    // A response that is not valid JSON throws here. That counts
                                    // as a failed attempt, just like a network error.
                                    _currentUser = JObject.Parse(user.Result);

                                    // Stores the fresh profile so the next cold start can skip the
                                    // blocking fetch while the entry is valid.
                                    AddUserToCache(user.Result);
                                }
                                catch (Exception e)
                                {
                                    // Each failed attempt shows a toast on the UI thread with the
                                    // exception message, so up to 10 toasts can appear.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        DependencyService.Get<IToastNotificator>().
                                            Notify(new NotificationOptions()
                                            {
                                                Title = "Ошибка получения пользователя",
                                                Description = e.Message,
                                                IsClickable = false
                                            });
                                    });

                                    // Retry after a failure; success leaves the loop at the break
                                    // below.
                                    continue;
                                }
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // The in-memory copy is returned at once, and a background refresh may still
                    // be started below.
                    isUserUpdating = true;
                }

                // A refresh runs only when a copy already exists and no other refresh is in
                // flight.
                if (isUserUpdating && !IsLastCurrentUserUpdating)
                {
                    // At most one refresh per minute. The first call after start always qualifies
                    // because the last update time starts at DateTime.MinValue.
                    if (LastCurrentUserUpdateTime < DateTime.Now.AddMinutes(-1))
                    {
                        IsLastCurrentUserUpdating = true;
                        // This refresh is not awaited: the getter returns the older copy now, and
                        // the newer one replaces it when the request completes.
                        GetUserByIdJSON(CurrentUserId, 30).ContinueWith((t) =>
                        {
                            try
                            {
                                // If the request failed, t.Result throws here. The finally block
                                // still clears the flag and stamps the time, so the next try waits
                                // another minute.
                                _currentUser = JObject.Parse(t.Result);
                                AddUserToCache(t.Result);
                            }
                            finally
                            {
                                // Must always run, otherwise IsLastCurrentUserUpdating stays true
                                // and no later refresh would ever start.
                                IsLastCurrentUserUpdating = false;
                                LastCurrentUserUpdateTime = DateTime.Now;
                            }
                        });
                    }
                }
                return _currentUser;
            }
            // Setting this replaces only the in-memory copy; the database cache is left unchanged.
            set{ _currentUser = value; }
        }


        /// <summary>
        /// Возвращает идентификатор текущего пользователя, если он залогинен, иначе 0
        /// </summary>
        public static int CurrentUserId
        {
            get
            {
                // 0 is the "unknown" marker. The stored id is read once and kept for the rest of
                // the process.
                if (_currentUserId == 0)
                {
                    var userIdCacheItem = TorteZaDatabase.GetItem(DBCacheItem.GetKey("cik-userid", "dct", false));
                    if (userIdCacheItem != null && userIdCacheItem.IsValid)
                    {
                        // The stored value is written at login or registration from the user's Id,
                        // so it is expected to be an integer string. Anything else makes int.Parse
                        // throw.
                        _currentUserId = int.Parse(userIdCacheItem.Item);
                    }
                }
                // Returns 0 when nobody is signed in or the stored entry has expired.
                return _currentUserId;
            }
            set
            {
                _currentUserId = value;
            }
        }

        /// <summary>
        /// Registration date of the signed-in member, parsed from the "RegistrationDate" field of
        /// CurrentUser. Reading it may block, because it goes through the CurrentUser getter.
        /// </summary>
        public static DateTime CurrentUserRegDate
        {
            get
            {
                // If CurrentUser is null, the indexer throws a NullReferenceException rather than
                // returning MinValue.
                if (currentUserRegDate == DateTime.MinValue && CurrentUser["RegistrationDate"] != null)
                {
                    // The server sends the date as text in Russian culture format, for example
                    // "25.03.2015 14:07:00" (day first). Parsing with the device culture could
                    // swap day and month or fail.
                    IFormatProvider culture = new CultureInfo("ru-RU");
                    currentUserRegDate = DateTime.Parse((string)CurrentUser["RegistrationDate"], culture);
                }
                return currentUserRegDate;
            }
        }

        /// <summary>
        /// Добавляет указанного пользователя в избранные
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="id">Идентификатор добавляемого пользователя</param>
        public static void AddToFavoritesAsync(Action<string> callback, int id)
        {
            // Every *Async wrapper in this class follows the same pattern. The callback runs on a
            // thread-pool thread, not the UI thread, so UI updates must be marshalled by the
            // caller. If the request faults, t.Result throws inside the try, the exception is
            // swallowed, and the callback is never called. Exceptions thrown by the callback
            // itself are swallowed too.
            AddToFavoritesJSON(id).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Добавляет указанного пользователя в список заблокированных
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="id">Идентификатор добавляемого пользователя</param>
        public static void BanUserAsync(Action<string> callback, int id)
        {
            BanUserJSON(id).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }
        /// <summary>
        /// Очищает ticket из настройки
        /// </summary>
        public static void ClearLoginTicket()
        {
            // Device.OnPlatform takes iOS, Android and Windows Phone actions in that order. Push
            // is therefore unregistered only on Android, matching the register calls at login and
            // registration.
            Device.OnPlatform(
                null,
                () =>
                {
                    CrossPushNotification.Current.Unregister();
                },
                null
            );
            // Removes only the session ticket. The stored member id, the cached profile and the
            // in-memory _currentUser are left as they are.
            TorteZaDatabase.RemoveItem(DBCacheItem.GetKey("cik-ticket", "dct", false));
        }

        /// <summary>
        /// Возвращает список активных симпатий
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        public static void GetActiveSearchUsersAsync(Action<string> callback)
        {
            GetActiveSearchUsersJSON().ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает список самых красивых рандомных пользователей..
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        public static void GetBeautyUsersAsync(Action<string> callback, bool inMyRegion, bool inMyAgeCategory, int p = 0)
        {
            GetBeautyUsersJSON(inMyRegion, inMyAgeCategory, p).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает список пользователей, добавленных в избранные
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="p">Номер страницы</param>
        /// <param name="pageSize">Размер страницы</param>
        public static void GetFavoriteUsersAsync(Action<string> callback, int p = 0, int pageSize = 20)
        {
            GetFavoriteUsersJSON(p, pageSize).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает список гостей
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="p">Номер страницы</param>
        /// <param name="pageSize">Размер страницы</param>
        public static void GetGuestUsersAsync(Action<string> callback, int p = 0, int pageSize = 20)
        {
            GetGuestUsersJSON(p, pageSize).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Проверяет, залогинен ли пользователь. Если да, то возвращает идентификатор текущей сессии, иначе - null
        /// </summary>
        public static string GetLoginTicket()
        {
            // Returns the session ticket stored at login or registration, or null if none is
            // stored or it has expired.
            var ticketCacheItem = TorteZaDatabase.GetItem(DBCacheItem.GetKey("cik-ticket", "dct", false));
            if (ticketCacheItem != null && ticketCacheItem.IsValid)
            {
                return ticketCacheItem.Item;
            }
            return null;
        }

        /// <summary>
        /// Возвращает список пользователей поблизости
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        public static void GetNearUsersAsync(Action<string> callback, int id, double x, double y, int p = 0, int pageSize = 20)
        {
            // x and y are sent as decimal strings with a dot separator; see GetNearUsersJSON.
            GetNearUsersJSON(id,x,y, p, pageSize).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает список входящих новых событий (сообщения и комментарии) и прочее
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        public static void GetNewCount(Action<string> callback)
        {
            GetNewCountJSON().ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает список пользователей онлайн
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="gender">Пол</param>
        public static void GetOnlineUsersAsync(Action<string> callback, int cityId = 0, int gender = 0, int p = 0, int pageSize = 10)
        {
            GetOnlineUsersJSON(cityId, gender, p, pageSize).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает список самых популярных пользователей
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        public static void GetPopularUsersAsync(Action<string> callback, bool inMyRegion, bool inMyAgeCategory, int p = 0)
        {
            GetPopularUsersJSON(inMyRegion, inMyAgeCategory, p).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает список рекомендованных пользователей с параметрами поиска
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="id">Идентификатор авторизованного пользователя составляющего рекомендации</param>
        /// <param name="gender">Пол</param>
        /// <param name="ageFrom">Начальная граница возраста</param>
        /// <param name="ageTo">Конечная граница возраста</param>
        /// <param name="cityId">Идентификатор населенного пункта</param>
        public static void GetRecomendedUsersAsync(Action<string> callback, int id, int gender = 0, int ageFrom = 0, int ageTo = 0, int cityId = 0)
        {
            GetRecomendedUsersJSON(id, gender, ageFrom, ageTo, cityId).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает список рекомендованных пользователей с параметрами поиска.
        /// Список для указанного пользователя, т.е. какие пользователи можно рекомендовать ему
        /// с параметрами по дефолту
        /// </summary>
        /// <param name="id">Идентификатор авторизованного пользователя составляющего рекомендации</param>
        public static async Task<string> GetRecomendedUsersJSON(int id, int gender = 0, int ageFrom = 0, int ageTo = 0, int cityId = 0)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetRecomendedUsers?userId=" + id + "&gender=" + gender + "&ageFrom=" + ageFrom + "&ageTo=" + ageTo + "&cityId=" + cityId), 0);
        }

        /// <summary>
        /// Возвращает список пользователей, просмотревших текущего пользователя
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="p">Номер страницы</param>
        /// <param name="pageSize">Размер страницы</param>
        public static void GetSeenUsersAsync(Action<string> callback, int p = 0, int pageSize = 20)
        {
            GetSeenUsersJSON(p, pageSize).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает данные пользователя с указанным идентификатором
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="id">Идентификатор искомого пользователя</param>
        /// <param name="isNoCache">Не проверять кэш, всегда идти на сервер (TL-964)</param>
        public static void GetUserByIdAsync(Action<string> callback, int id, bool isNoCache = false)
        {
            // Container name for the in-memory CacheHelper. ClearUserCache uses the same literal,
            // so both must change together.
            string cacheContainerName = "UserDAL.GetUserByIdAsync";

            var cacheItem = CacheHelper.Get(cacheContainerName, id.ToString());
            // A cached HTML page is never served as user data. isNoCache forces a server request
            // even when a cached entry exists.
            if (cacheItem != null && !cacheItem.Contains("<!DOCTYPE html") && !isNoCache)
            {
                if (callback != null)
                {
                    callback(cacheItem);
                }
            }
            else
            {
                GetUserByIdJSON(id).ContinueWith((t) =>
                {
                    try
                    {
                        // Only profiles with AccountStatus "1" are cached, for 15 units of
                        // CacheHelper time. Other statuses, or none, are passed to the callback but
                        // fetched again next time. If the body is not JSON, this throws and the
                        // callback, which would parse it as JSON too, is not called.
                        if (!string.IsNullOrEmpty(t.Result) && (string)JObject.Parse(t.Result)["AccountStatus"] == "1")
                        {
                            CacheHelper.Add(cacheContainerName, id.ToString(), t.Result, 15);
                        }
                        if (callback != null)
                        {
                            callback(t.Result);
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Очистить кэш данных пользователя (сервиса)
        /// </summary>
        /// <param name="id">Идентификатор пользователя</param>
        public static void ClearUserCache(int id)
        {
            // Drops only the in-memory CacheHelper entry for this id; the database cache entry is
            // kept.
            CacheHelper.Clear("UserDAL.GetUserByIdAsync", id.ToString());
        }

        /// <summary>
        /// Loads one page of events for the given member; p is the page number and pageSize the
        /// number of events.
        /// </summary>
        public static void GetUserNotificationsAsync(Action<string> callback, int userId, int p = 0, int pageSize = 20)
        {
            GetUserNotificationsJSON(userId, p, pageSize).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает данные о взаимоотношениях пользователя с указанным идентификатором
        /// с текущим авторизованным
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="id">Идентификатор искомого пользователя</param>
        public static void GetUserRelationsAsync(Action<string> callback, int id)
        {
            GetUserRelationsJSON(id).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Выполняет вход на сервер под указанными пользователем
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="email">Электронный адрес пользователя</param>
        /// <param name="password">Пароль</param>
        public static void LoginAsync(Action<string> callback, string email, string password)
        {
            LoginJSON(email, password).ContinueWith((t) =>
            {
                // The task has already finished inside ContinueWith. If it faulted, Wait() throws
                // here, and the continuation at the end hands the callback null.
                t.Wait();
                // "timeout" is the text the request returns when there is no connection. In that
                // case only a toast is shown and the callback is never called.
                if (t.Result.Equals("timeout"))
                {
                    IToastNotificator notifier = DependencyService.Get<IToastNotificator>();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        notifier.Notify(new NotificationOptions()
                        {
                            Title = "Предупреждение",
                            Description = "Связь отсутствует",
                            IsClickable = false
                        });
                    });
                }
                else
                {
                    // A body that is not JSON throws here, as none (an HTTP error) does at the
                    // check above; the continuation at the end then hands the callback null.
                    var result = JObject.Parse(t.Result);
                    // Any status other than "1" is a failed login. The callback receives just the
                    // status text, and nothing is stored.
                    if ((string)result["status"] != "1")
                    {
                        if (callback != null)
                        {
                            try
                            {
                                callback((string)result["status"]);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        return;
                    }
                    var user = result["user"];
                    // The ticket and the member id are stored with the same lifetime of 200000, so
                    // the session and CurrentUserId expire together.
                    TorteZaDatabase.AddItem(new DBCacheItem("cik-ticket", (string)result["ticket"], "dct", 200000, false));
                    TorteZaDatabase.AddItem(new DBCacheItem("cik-userid", (string)user["Id"], "dct", 200000, false));
                    // Writes the profile to the database cache so that CurrentUser does not need a
                    // blocking fetch after a restart.
                    AddUserToCache(user.ToString());

                    // Setting the in-memory fields directly means CurrentUserId does not have to
                    // go back to the database right away.
                    _currentUser = JObject.Parse(user.ToString());
                    CurrentUserId = (int)user["Id"];

                    // Second argument of Device.OnPlatform, so push registration happens on
                    // Android only; this mirrors ClearLoginTicket.
                    Device.OnPlatform(
                        null,
                        () =>
                        {
                            CrossPushNotification.Current.Register();
                        },
                        null
                    );

                    // Resets the stored questionnaire hint counter to "0" on every successful
                    // sign-in.
                    TorteZaDatabase.AddItem(new DBCacheItem("cik-quesionnairehinttimes", "0", "dct", 200000, false));

                    if (callback != null)
                    {
                        try
                        {
                            callback((string)result["status"]);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }).ContinueWith((t) =>
            {
                // The steps above threw (a faulted request, no body or one that is not JSON):
                // the callback gets null, which the caller takes as a failed login.
                if (t.IsFaulted && callback != null)
                {
                    try
                    {
                        callback(null);
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Выполняет регистрацию пользователя
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="cityId">Идентификатор города</param>
        /// <param name="email">Электронный адрес</param>
        /// <param name="name">Имя в системе</param>
        /// <param name="password">Пароль</param>
        /// <param name="year">Год даты рождения</param>
        /// <param name="month">Месяц даты рождения</param>
        /// <param name="day">День даты рождения</param>
        /// <param name="gender">Пол (0 - мужской, 1 - женский)</param>
        public static void RegistrationAsync(Action<string> callback, int cityId, string email, string name, string password, int year, int month, int day, int gender)
        {
            RegistrationJSON(cityId, email, name, password, year, month, day, gender).ContinueWith((t) =>
            {
                // "timeout" means no connection. Only a toast is shown and the callback is not
                // called.
                if (t.Result.Equals("timeout"))
                {
                    IToastNotificator notifier = DependencyService.Get<IToastNotificator>();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        notifier.Notify(new NotificationOptions()
                        {
                            Title = "Предупреждение",
                            Description = "Связь отсутствует",
                            IsClickable = false
                        });
                    });
                }
                else
                {
                    try
                    {
                        var result = JObject.Parse(t.Result);
                        // On failure the callback receives the whole response JSON, not just the
                        // status as in LoginAsync, so callers can read error details.
                        if ((string)result["status"] != "1")
                        {
                            if (callback != null)
                            {
                                try
                                {
                                    callback(result.ToString());
                                }
                                catch (Exception)
                                {
                                }
                            }
                            return;
                        }
                        // Success path. The same storing steps as in LoginAsync, and in the same
                        // order.
                        var user = result["user"];
                        TorteZaDatabase.AddItem(new DBCacheItem("cik-ticket", (string)result["ticket"], "dct", 200000, false));
                        TorteZaDatabase.AddItem(new DBCacheItem("cik-userid", (string)user["Id"], "dct", 200000, false));
                        AddUserToCache(user.ToString());

                        _currentUser = JObject.Parse(user.ToString());
                        CurrentUserId = (int)user["Id"];

                        Device.OnPlatform(
                            null,
                            () =>
                            {
                                CrossPushNotification.Current.Register();
                            },
                            null);

                        TorteZaDatabase.AddItem(new DBCacheItem("cik-quesionnairehinttimes", "0", "dct", 200000, false));

                        if (callback != null)
                        {
                            try
                            {
                                callback((string)result["status"]);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Reached when the body is not JSON or lacks expected fields. The raw
                        // response text is passed to the callback instead.
                        if (callback != null)
                        {
                            try
                            {
                                callback(t.Result);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }).ContinueWith((t) =>
            {
                // The timeout check above threw (a faulted request, or no body on an HTTP
                // error): the callback gets null, which the caller shows as a failed registration.
                if (t.IsFaulted && callback != null)
                {
                    try
                    {
                        callback(null);
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Удаляет указанного пользователя из избранных
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="id">Идентификатор удаляемого пользователя</param>
        public static void RemoveFromFavoritesAsync(Action<string> callback, int id)
        {
            RemoveFromFavoritesJSON(id).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает список пользователей согласно критериям поиска
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="gender">Пол</param>
        /// <param name="ageFrom">Минимальный возраст</param>
        /// <param name="ageTo">Максимальный возраст</param>
        /// <param name="countryId">Идентификатор страны</param>
        /// <param name="regionId">Идентификатор региона</param>
        /// <param name="cityId">Идентификатор населенного пункта</param>
        /// <param name="isOnline">Только сейчас онлайн</param>
        /// <param name="onlyWithPhoto">Только с фотографией</param>
        /// <param name="advSearch">Расширенный поиск</param>
        /// <param name="heightFrom">Минимальный рост</param>
        /// <param name="heightTo">Максимальный рост</param>
        /// <param name="p">Номер страницы</param>
        public static void SearchUsersAsync(Action<string> callback, int gender, int ageFrom, int ageTo, int countryId, int regionId, int cityId, bool isOnline, bool onlyWithPhoto, int metroStationId, int areaId, bool advSearch = false, int mfh = 0, int ddh = 0, int zzsxH = 0, int heightFrom = 0, int heightTo = 0, int p = 0)
        {
            // All filters are sent as a POST form; see SearchUsersJSON for the field names.
            SearchUsersJSON(gender, ageFrom, ageTo, countryId, regionId, cityId, isOnline, onlyWithPhoto, metroStationId, areaId, advSearch, mfh, ddh, zzsxH, heightFrom, heightTo, p).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Возвращает количество LOVE пополнение счёта
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="productId">ИД товара</param>
        /// <param name="orderId">ИД заказа в инвойсте</param>
        /// <param name="code">Код маергента</param>
        public static void TopupLoveAsync(Action<string> callback, string productId, string orderId, string code)
        {
            TopupLoveJSON(productId, orderId, code).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Удаляет указанного пользователя из заблокированных
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="id">Идентификатор удаляемого пользователя</param>
        public static void UnbanUserAsync(Action<string> callback, int id)
        {
            UnbanUserJSON(id).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Обновляет местоположение указанного пользователя
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="id">Идентификатор пользователя</param>
        public static void UpdateUserLocationAsync(Action<string> callback, int id, double x, double y)
        {
            UpdateUserLocationJSON(id, x, y).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Добавляет указанному пользователю устройство и токен, если их нет, и устанавливает текущее устройство
        /// </summary>
        /// <param name="id">Идентификатор добавляемого пользователя</param>
        /// <param name="type">Тип устройства (android, wp или ios)</param>
        /// <param name="key">Токен устройства</param>
        public static void UpdateUserMobileInfo(int id, string type, string key)
        {
            // This call blocks until the request finishes, and any failure is ignored, so the
            // caller gets no sign of success or failure.
            try
            {
                // The token is escaped with Uri.EscapeDataString because it may hold characters
                // such as '+', '/' or '=' that would break the query string. type is inserted as
                // it is.
                BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "UpdateUserMobileInfo?id=" + id + "&type=" + type + "&key=" + Uri.EscapeDataString(key)), 0).Wait();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Просматривает выбранного пользователя и добавляет в историю просмотров
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="userId">Идентификатор просматриваемого пользователя</param>
        public static void ViewUserAsync(Action<string> callback, int userId)
        {
            ViewUserJSON(userId).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        public static void ViewUserDatingAsync(Action<string> callback, int userId, bool isLiked)
        {
            ViewUserDatingJSON(userId, isLiked).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Добавляет указанного пользователя в избранные
        /// </summary>
        /// <param name="id">Идентификатор добавляемого пользователя</param>
        private static async Task<string> AddToFavoritesJSON(int id)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "AddUserToFavorites?id=" + id), 0);
        }

        /// <summary>
        /// Добавляет указанного пользователя в кэш
        /// </summary>
        /// <param name="userJson">Данные пользователя</param>
        private static void AddUserToCache(string userJson)
        {
            // The cache key is taken from the profile's own Id, so the JSON must contain an Id
            // field. Otherwise the key would end up as just "cik-user".
            var user = JObject.Parse(userJson);
            // Profile entries use lifetime 60, far shorter than the 200000 used for the ticket and
            // id, so the profile is reloaded from the server much more often than the session
            // expires.
            TorteZaDatabase.AddItem(new DBCacheItem("cik-user" + user["Id"], userJson, 
                "uct", 60, false));
        }

        /// <summary>
        /// Очищает кешированные данные о текущем пользователе, требуется для обновления данных
        /// </summary>
        public static void ClearUserCache()
        {
            // Clears both the database entry and the CacheHelper entry for the signed-in member,
            // so the next read goes to the server.
            TorteZaDatabase.RemoveItem("cik-user" + CurrentUserId);
            CacheHelper.Clear("UserDAL.GetUserByIdAsync", CurrentUserId.ToString());
        }

        /// <summary>
        /// Добавляет указанного пользователя в список заблокированных
        /// </summary>
        /// <param name="id">Идентификатор добавляемого пользователя</param>
        private static async Task<string> BanUserJSON(int id)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "BanUser?id=" + id), 0);
        }

        /// <summary>
        /// Возвращает список активных симпатий
        /// </summary>
        private static async Task<string> GetActiveSearchUsersJSON()
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetActiveSearchUsers"), 0);
        }

        /// <summary>
        /// Возвращает список самых красивых рандомных пользователей..
        /// </summary>
        private static async Task<string> GetBeautyUsersJSON(bool inMyRegion, bool inMyAgeCategory, int p = 0)
        {
            // A bool added to a string becomes "True" or "False", so the server receives
            // capitalised values.
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetBeautyUsers?inMyRegion=" + inMyRegion + "&inMyAgeCategory=" + inMyAgeCategory + "&p=" + p), 0);
        }

        /// <summary>
        /// Возвращает список пользователей, добавленных в избранные
        /// </summary>
        /// <param name="p">Номер страницы</param>
        /// <param name="pageSize">Размер страницы</param>
        private static async Task<string> GetFavoriteUsersJSON(int p = 0, int pageSize = 20)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetFavoriteUsers?p=" + p + "&pageSize=" + pageSize), 0);
        }

        /// <summary>
        /// Возвращает список гостей
        /// </summary>
        private static async Task<string> GetGuestUsersJSON(int p = 0, int pageSize = 20)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetGuestUsers?p=" + p + "&pageSize=" + pageSize), 0);
        }

        private static async Task<string> GetNearUsersJSON(int id, double x, double y, int p = 0, int pageSize = 20)
        {
            // ToString("G") follows the device culture, which may use a comma as the decimal
            // separator. Replacing it gives the dot form, for example 55,7963 becomes "55.7963".
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetNearUsers?id=" + id + "&x=" + x.ToString("G").Replace(",", ".") + "&y=" + y.ToString("G").Replace(",", ".") + "&p=" + p + "&pageSize=" + pageSize), 0);
        }

        private static async Task<string> GetNewCountJSON()
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetNewCount"), 0);
        }

        /// <summary>
        /// Возвращает список пользователей онлайн
        /// </summary>
        /// <param name="gender">Пол</param>
        private static async Task<string> GetOnlineUsersJSON(int cityId = 0, int gender = 0, int p = 0, int pageSize = 10)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetOnlineUsers?cityId=" + cityId + "&gender=" + gender + "&p=" + p + "&pageSize=" + pageSize), 0);
        }

        /// <summary>
        /// Возвращает список самых популярных пользователей
        /// </summary>
        private static async Task<string> GetPopularUsersJSON(bool inMyRegion, bool inMyAgeCategory, int p = 0)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetPopularUsers?inMyRegion=" + inMyRegion + "&inMyAgeCategory=" + inMyAgeCategory + "&p=" + p), 0);
        }

        /// <summary>
        /// Возвращает список пользователей, просмотревших текущего пользователя
        /// </summary>
        /// <param name="p">Номер страницы</param>
        /// <param name="pageSize">Размер страницы</param>
        private static async Task<string> GetSeenUsersJSON(int p = 0, int pageSize = 20)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetSeenUsers?p=" + p + "&pageSize=" + pageSize), 0);
        }

        /// <summary>
        /// Возвращает данные пользователя с указанным идентификатором
        /// </summary>
        /// <param name="id">Идентификатор искомого пользователя</param>
        private static async Task<string> GetUserByIdJSON(int id, int timeOut = 0)
        {
            // timeOut 0 is the default used by most calls here. CurrentUser passes 30 for its own
            // fetches.
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetUserByIdJSON?id=" + id), timeOut);
        }

        /// <summary>
        /// Возвращает список событий указанного пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя в системе</param>
        /// <param name="p">Номер страницы</param>
        /// <param name="pageSize">Количество событий в ответе</param>
        private static async Task<string> GetUserNotificationsJSON(int userId, int p, int pageSize)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetUserNotifications?userId=" + userId + "&p=" + p + "&pageSize=" + pageSize), 0);
        }

        /// <summary>
        /// Возвращает данные о взаимоотношениях пользователя с указанным идентификатором
        /// с текущим авторизованным
        /// </summary>
        /// <param name="id">Идентификатор искомого пользователя</param>
        private static async Task<string> GetUserRelationsJSON(int id)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetUserRelation?id=" + id), 0);
        }

        /// <summary>
        /// Выполняет вход на сервер под указанными пользователем
        /// </summary>
        /// <param name="email">Электронный адрес пользователя</param>
        /// <param name="password">Пароль</param>
        private static async Task<string> LoginJSON(string email, string password)
        {
            // Any previous session is dropped before signing in again. On Android this also
            // unregisters push, and the login success path registers it again.
            if (GetLoginTicket() != null)
            {
                ClearLoginTicket();
            }
            // Credentials are sent in the POST body, not in the URL.
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "login"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("email", email) },
                { new KeyValuePair<string, string>("password", password) }
            }, true);
        }

        /// <summary>
        /// Выполняет регистрацию пользователя в системе
        /// </summary>
        /// <param name="email">Электронный адрес</param>
        /// <param name="name">Имя в системе</param>
        /// <param name="password">Пароль</param>
        /// <param name="year">Год даты рождения</param>
        /// <param name="month">Месяц даты рождения</param>
        /// <param name="day">День даты рождения</param>
        /// <param name="gender">Пол (0 - мужской, 1 - женский)</param>
        private static async Task<string> RegistrationJSON(int cityId, string email, string name, string password, int year, int month, int day, int gender)
        {
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "Registration"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("cityId", cityId.ToString()) },
                { new KeyValuePair<string, string>("email", email) },
                { new KeyValuePair<string, string>("name", name) },
                { new KeyValuePair<string, string>("password", password) },
                { new KeyValuePair<string, string>("year", year.ToString()) },
                { new KeyValuePair<string, string>("month", month.ToString()) },
                { new KeyValuePair<string, string>("day", day.ToString()) },
                { new KeyValuePair<string, string>("gender", gender.ToString()) }
            }, true);
        }

        /// <summary>
        /// Удаляет указанного пользователя из избранных
        /// </summary>
        /// <param name="id">Идентификатор удаляемого пользователя</param>
        private static async Task<string> RemoveFromFavoritesJSON(int id)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "RemoveUserFromFavorites?id=" + id), 0);
        }

        /// <summary>
        /// Возвращает список пользователей, согласно критериям поиска
        /// </summary>
        /// <param name="gender">Пол</param>
        /// <param name="ageFrom">Минимальный возраст</param>
        /// <param name="ageTo">Максимальный возраст</param>
        /// <param name="countryId">Идентификатор страны</param>
        /// <param name="regionId">Идентификатор региона</param>
        /// <param name="cityId">Идентификатор населенного пункта</param>
        /// <param name="isOnline">Только сейчас онлайн</param>
        /// <param name="onlyWithPhoto">Только с фотографией</param>
        /// <param name="advSearch">Расширенный поиск</param>
        /// <param name="heightFrom">Минимальный рост</param>
        /// <param name="heightTo">Максимальный рост</param>
        /// <param name="p">Номер страницы</param>
        private static async Task<string> SearchUsersJSON(int gender, int ageFrom, int ageTo, int countryId, int regionId, int cityId, bool isOnline, bool onlyWithPhoto, int metroStationId, int areaId, bool advSearch = false, int mfh = 0, int ddh = 0, int zzsxH = 0, int heightFrom = 0, int heightTo = 0, int p = 0)
        {
            // Field names must match the server form names exactly, including their casing (for
            // example "CityID" and "ZZSxH"). Booleans are sent as lowercase "true"/"false", unlike
            // the "True"/"False" produced in the query strings above.
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "SearchUsers"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("Gender", gender.ToString()) },
                { new KeyValuePair<string, string>("AgeFrom", ageFrom.ToString()) },
                { new KeyValuePair<string, string>("AgeTo", ageTo.ToString()) },
                { new KeyValuePair<string, string>("CountryID", countryId.ToString()) },
                { new KeyValuePair<string, string>("RegionID", regionId.ToString()) },
                { new KeyValuePair<string, string>("IsOnline", isOnline ? "true" : "false") },
                { new KeyValuePair<string, string>("OnlyWithPhoto", onlyWithPhoto ? "true" : "false") },
                { new KeyValuePair<string, string>("CityID", cityId.ToString()) },
                { new KeyValuePair<string, string>("MetroStationID", metroStationId.ToString()) },
                { new KeyValuePair<string, string>("AreaID", areaId.ToString()) },
                { new KeyValuePair<string, string>("AdvSearch", advSearch ? "true" : "false") },
                { new KeyValuePair<string, string>("MFH", mfh.ToString()) },
                { new KeyValuePair<string, string>("DDH", ddh.ToString()) },
                { new KeyValuePair<string, string>("ZZSxH", zzsxH.ToString()) },
                { new KeyValuePair<string, string>("HeightFrom", heightFrom.ToString()) },
                { new KeyValuePair<string, string>("HeightTo", heightTo.ToString()) },
                { new KeyValuePair<string, string>("p", p.ToString()) }
            }, false, 0);
        }

        /// <summary>
        /// Возвращает количество LOVE пополнение счёта
        /// </summary>
        /// <param name="productId">ИД товара</param>
        /// <param name="orderId">ИД заказа в инвойсте</param>
        /// <param name="code">Код маергента</param>
        private static async Task<string> TopupLoveJSON(string productId, string orderId, string code)
        {
            // Uri.EscapeUriString leaves '&', '=' and '+' unescaped. A value containing them would
            // be read by the server as extra or altered query parameters.
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "TopupLove?productId=" + Uri.EscapeUriString(productId) + "&orderId=" + Uri.EscapeUriString(orderId) + "&code=" + Uri.EscapeUriString(code)), 0);
        }

        /// <summary>
        /// Удаляет указанного пользователя из заблокированных
        /// </summary>
        /// <param name="id">Идентификатор удаляемого пользователя</param>
        private static async Task<string> UnbanUserJSON(int id)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "UnbanUser?id=" + id), 0);
        }

        /// <summary>
        /// Обновляет местоположение указанного пользователя
        /// </summary>
        /// <param name="id">Идентификатор пользователя</param>
        private static async Task<string> UpdateUserLocationJSON(int id, double x, double y)
        {
            // Same dot-separator conversion as GetNearUsersJSON, for example -0,5 becomes "-0.5".
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "UpdateUserLocation?id=" + id + "&x=" + x.ToString("G").Replace(",", ".") + "&y=" + y.ToString("G").Replace(",", ".")), 0);
        }

        /// <summary>
        /// Просматривает выбранного пользователя и добавляет в историю просмотров
        /// </summary>
        /// <param name="userId">Идентификатор просматриваемого пользователя</param>
        private static async Task<string> ViewUserDatingJSON(int userId, bool isLiked)
        {
            // isLiked is sent as 1 or 0 rather than True/False.
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "ViewUserDating?userId=" + userId + "&isLiked=" + (isLiked ? 1 : 0) ), 0);
        }

        /// <summary>
        /// Просматривает выбранного пользователя и добавляет в историю просмотров
        /// </summary>
        /// <param name="userId">Идентификатор просматриваемого пользователя</param>
        private static async Task<string> ViewUserJSON(int userId)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "ViewUser?userId=" + userId), 0);
        }

        /// <summary>
        /// Логает ошибку
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        /// <param name="message">Текст ошибки</param>
        public static void LogMobileError(Action<string> callback, string message)
        {
            LogMobileErrorJSON(message).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// The request flags are fixed at true, 0, true here. They differ from the other POST calls
        /// in this class only by the extra trailing true.
        /// </summary>
        private static async Task<string> LogMobileErrorJSON(string message)
        {
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "LogMobileError"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("message", message) }
            }, true, 0, true);
        }

        /// <summary>
        /// Сохраняет анкету 1
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        public static void SaveDateForm1(Action<string> callback, string name, DateTime birthDate, int countryId, int regionId, int cityId, string aboutMe)
        {
            SaveDateForm1JSON(name, birthDate, countryId, regionId, cityId, aboutMe).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private static async Task<string> SaveDateForm1JSON(string name, DateTime birthDate, int countryId, int regionId, int cityId, string aboutMe)
        {
            // The member's cached profile is dropped before saving, so the next GetUserByIdAsync
            // goes to the server and returns the edited data. It is dropped even if the save later
            // fails.
            UserDAL.ClearUserCache(CurrentUserId);
            // The birth date goes as yyyy-MM-dd whatever the phone's regional settings, so the
            // server reads the same day and month.
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "SaveDateForm1"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("name", name) },
                { new KeyValuePair<string, string>("birthDate", birthDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) },
                { new KeyValuePair<string, string>("countryId", countryId.ToString()) },
                { new KeyValuePair<string, string>("regionId", regionId.ToString()) },
                { new KeyValuePair<string, string>("cityId", cityId.ToString()) },
                { new KeyValuePair<string, string>("aboutMe", aboutMe) },
            }, true, 0);
        }

        /// <summary>
        /// Сохраняет анкету 2
        /// </summary>
        /// <param name="callback">Метод обратного вызова</param>
        public static void SaveDateForm2(Action<string> callback, string height, string weight, string nationality, string body, string hairColor,
            string eyeColor, string religion, string religionRelation, string education, string languages, string tatarLanguageSkill,
            string business, string financialStatus, string profStatus, string married, string childs, string houseType, string transport,
            string cottage, string sexExperience, string smoke, string alchohol, string traveling, string immigration)
        {
            SaveDateForm2JSON(height, weight, nationality, body, hairColor, eyeColor, religion, religionRelation, education, languages,
            tatarLanguageSkill, business, financialStatus, profStatus, married, childs, houseType, transport, cottage,
             sexExperience, smoke, alchohol, traveling, immigration).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private static async Task<string> SaveDateForm2JSON(string height, string weight, string nationality, string body, string hairColor,
            string eyeColor, string religion, string religionRelation, string education, string languages, string tatarLanguageSkill,
            string business, string financialStatus, string profStatus, string married, string childs, string houseType, string transport,
            string cottage, string sexExperience, string smoke, string alchohol, string traveling, string immigration)
        {
            // Same cache drop as form 1, for the same reason.
            UserDAL.ClearUserCache(CurrentUserId);
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "SaveDateForm2"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("height", height) },
                { new KeyValuePair<string, string>("weight", weight) },
                { new KeyValuePair<string, string>("nationality", nationality) },
                { new KeyValuePair<string, string>("body", body) },
                { new KeyValuePair<string, string>("hairColor", hairColor) },
                { new KeyValuePair<string, string>("eyeColor", eyeColor) },
                { new KeyValuePair<string, string>("religion", religion) },
                { new KeyValuePair<string, string>("religionRelation", religionRelation) },
                { new KeyValuePair<string, string>("education", education) },
                { new KeyValuePair<string, string>("languages", languages) },
                { new KeyValuePair<string, string>("tatarLanguageSkill", tatarLanguageSkill) },
                { new KeyValuePair<string, string>("business", business) },
                { new KeyValuePair<string, string>("financialStatus", financialStatus) },
                { new KeyValuePair<string, string>("profStatus", profStatus) },
                { new KeyValuePair<string, string>("married", married) },
                { new KeyValuePair<string, string>("childs", childs) },
                { new KeyValuePair<string, string>("houseType", houseType) },
                { new KeyValuePair<string, string>("transport", transport) },
                { new KeyValuePair<string, string>("cottage", cottage) },
                { new KeyValuePair<string, string>("sexExperience", sexExperience) },
                { new KeyValuePair<string, string>("smoke", smoke) },
                { new KeyValuePair<string, string>("alchohol", alchohol) },
                { new KeyValuePair<string, string>("traveling", traveling) },
                { new KeyValuePair<string, string>("immigration", immigration) },
            }, true, 0);
        }

        /// <summary>
        /// Сохраняет анкету 3
        /// </summary>
        /// <param name="saveCallback">Метод обратного вызова</param>
        /// <param name="userQuestMeetingFor">Цели поиска</param>
        /// <param name="userPartnerLookingFor">Кого ищу</param>
        /// <param name="userPartnerAgeFrom">Возраст от</param>
        /// <param name="userPartnerAgeTo">Возраст до</param>
        /// <param name="userPartnerHeightFrom">Рост от</param>
        /// <param name="userPartnerHeightTo">Рост до</param>
        public static void SaveDateForm3(Action<string> saveCallback, string userQuestMeetingFor, string userPartnerLookingFor, string userPartnerAgeFrom, string userPartnerAgeTo, string userPartnerHeightFrom, string userPartnerHeightTo)
        {
            SaveDateForm3JSON(userQuestMeetingFor, userPartnerLookingFor, userPartnerAgeFrom, userPartnerAgeTo, userPartnerHeightFrom, userPartnerHeightTo).ContinueWith((t) =>
            {
                try
                {
                    if (saveCallback != null)
                    {
                        saveCallback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private static async Task<string> SaveDateForm3JSON(string userQuestMeetingFor, string userPartnerLookingFor, string userPartnerAgeFrom, string userPartnerAgeTo, string userPartnerHeightFrom, string userPartnerHeightTo)
        {
            // Same cache drop as forms 1 and 2. The range values are sent as strings exactly as
            // given.
            UserDAL.ClearUserCache(CurrentUserId);
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "SaveDateForm3"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("userQuestMeetingFor", userQuestMeetingFor) },
                { new KeyValuePair<string, string>("userPartnerLookingFor", userPartnerLookingFor) },
                { new KeyValuePair<string, string>("userPartnerAgeFrom", userPartnerAgeFrom) },
                { new KeyValuePair<string, string>("userPartnerAgeTo", userPartnerAgeTo) },
                { new KeyValuePair<string, string>("userPartnerHeightFrom", userPartnerHeightFrom) },
                { new KeyValuePair<string, string>("userPartnerHeightTo", userPartnerHeightTo) }
            }, 
            true, 0);
        }
    }
}
