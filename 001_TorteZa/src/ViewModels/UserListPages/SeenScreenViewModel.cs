/*
 * Lists the users the current user has seen, 20 per page, through one shared view model that
 * getScreen creates once and resets through reparent on later visits. The constructor and reparent
 * either reuse the list cached in AppDataContext.Instance.SeenUsers or request page 0, and
 * RunSearchResultMore requests each following page. SearchUsersCallback works under the static
 * lock: it adds users whose ids are not yet in repeatedIds and publishes a copy through
 * LoadedUsers, which also refreshes the cache. Then it clears the loading flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TorteZa.DAL;
using TorteZa.Interfaces;
using TorteZa.Models;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views.UserListPages;
using Xamarin.Forms;

namespace TorteZa.ViewModels.UserListPages
{
    public class SeenScreenViewModel : BaseViewModel, ITitle
    {
        /// <summary>
        /// The single instance returned by getScreen; its list and paging state persist between
        /// visits.
        /// </summary>
        static SeenScreenViewModel mpvm;
        /// <summary>
        /// Static lock shared by the page request and the callback that appends the reply.
        /// </summary>
        private static readonly object lockObject = new object();
        #region Коммандные свойства
        private ICommand _menuCommand;
        private bool _isLoading = false;
        private ICommand _searchResultMoreCommand;
        #endregion
        #region Свойства
        /// <summary>
        /// Zero-based next page; each request sends it and then increments it.
        /// </summary>
        private int currentPage = 0;
        /// <summary>
        /// Users per page, sent with every request and used to turn a cached count into the next
        /// page: 45 cached users give page 2.
        /// </summary>
        const int PageSize = 20;
        /// <summary>
        /// Set by RunSearchResultMore and cleared by SearchUsersCallback, so only one further page
        /// is requested at a time.
        /// </summary>
        private bool IsDataLoading = false;
        /// <summary>
        /// Возможность запускать меню
        /// </summary>
        public bool CanRunMenu { get { return true; } }
        public bool CanRunSearchResultMore { get { return true; } }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Ids already in loadedUsers, used to skip users that a later page repeats.
        /// </summary>
        HashSet<int> repeatedIds = new HashSet<int>();
        private List<UserV1> loadedUsers = new List<UserV1>();
        /// <summary>
        /// A new reference stores a copy in AppDataContext.Instance.SeenUsers and raises the change
        /// on the main thread; the same reference is ignored, so callers assign a fresh copy.
        /// </summary>
        public List<UserV1> LoadedUsers
        {
            get { return loadedUsers; }
            set
            {
                if (loadedUsers == value)
                {
                    return;
                }
                loadedUsers = value;
                AppDataContext.Instance.SeenUsers = loadedUsers.ToList();
                Device.BeginInvokeOnMainThread(() => OnPropertyChanged());
            }
        }
        public ICommand MenuCommand
        {
            get { return _menuCommand; }
            set
            {
                if (_menuCommand == value)
                    return;
                _menuCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand SearchResultMoreCommand
        {
            get { return _searchResultMoreCommand; }
            set
            {
                if (_searchResultMoreCommand == value)
                    return;
                _searchResultMoreCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion
        /// <summary>
        /// Returns the single instance, building it on first use and otherwise reloading it through
        /// reparent; this screen takes no parameter, so GetScreenParameter is cleared.
        /// </summary>
        public static SeenScreenViewModel getScreen()
        {
            if (mpvm == null)
            {
                mpvm = new SeenScreenViewModel();
            }
            else
            {
                mpvm.reparent();
            }
            BaseViewModel.GetScreenParameter = null;
            return mpvm;
        }
        /// <summary>
        /// Drops the loaded users, known ids and page counter, then reloads the same way as the
        /// constructor; without a signed-in user the list stays empty.
        /// </summary>
        void reparent()  
        {
            currentPage = 0;
            loadedUsers.Clear();
            repeatedIds.Clear();

            if (UserDAL.CurrentUserId > 0)
            {
                if (AppDataContext.Instance.SeenUsers != null)
                {
                    LoadedUsers = AppDataContext.Instance.SeenUsers;
                    // Paging goes on after the cached full pages; their ids are known, so none is
                    // added twice.
                    repeatedIds.UnionWith(loadedUsers.Select(u => u.Id));
                    currentPage = loadedUsers.Count / PageSize;
                    return;
                }

                currentPage = 0;
                // Requests page 0; currentPage is 1 before the reply comes back.
                UserDAL.GetSeenUsersAsync(SearchUsersCallback, currentPage++, PageSize);
            }
        }

        /// <summary>
        /// Requests the next seen page. The flag is checked without the lock as a quick exit and
        /// again inside it, so two racing calls send only one request.
        /// </summary>
        public override void RunSearchResultMore()
        {
            if (UserDAL.CurrentUserId <= 0 || IsDataLoading)
            {
                return;
            }
            lock (lockObject)
            {
                if (IsDataLoading)//Не всегда может прерывать
                {
                    return;
                }
                IsDataLoading = true;
                IsLoading = true;
                UserDAL.GetSeenUsersAsync(SearchUsersCallback, currentPage++, PageSize);
            }
        }

        public void pushDetailScreen(UserV1 person)
        {
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), this.GetType());
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            MessagingCenter.Send(this, @"MenuWasRun");
        }

        /// <summary>
        /// Appends one page under the shared lock, skipping known ids and first replacing a lone Id
        /// 0 placeholder. Then it publishes a copy through LoadedUsers and clears both loading
        /// flags.
        /// </summary>
        private void SearchUsersCallback(string jsonResult)
        {
            lock (lockObject)
            {
                if (jsonResult != null)
                {
                    // One user with Id 0 is exactly the placeholder state, so real results are
                    // never trimmed here.
                    if (loadedUsers.Count == 1 && loadedUsers[0].Id == 0)
                    {
                        loadedUsers.RemoveAt(0);
                    }
                    var arr = Newtonsoft.Json.Linq.JArray.Parse(jsonResult);
                    for (int i = 0; i < arr.Count; i++)
                    {
                        var user = new UserV1((Newtonsoft.Json.Linq.JObject) arr[i]);
                        if (repeatedIds.Contains(user.Id))
                        {
                            continue;
                        }
                        loadedUsers.Add(user);
                        repeatedIds.Add(user.Id);
                    }
                }
                else if (loadedUsers.Count == 0)
                {
                    // A null result keeps the users loaded so far; with none, it leaves a single
                    // placeholder user, which the next successful page removes.
                    loadedUsers = new List<UserV1>(new[] {new UserV1(null)});
                }
                // A new reference, so the setter's same-reference check passes and the view and
                // the cache are updated.
                LoadedUsers = loadedUsers.ToList();
                IsLoading = false;
                IsDataLoading = false;
            }
        }

        /// <summary>
        /// Sets up tap handling and commands; with a signed-in user, it loads from the cache or
        /// requests page 0.
        /// </summary>
        private SeenScreenViewModel()
        {
            //Events
            MessagingCenter.Subscribe<SearchResultScreenPage2, UserV1>(this, @"PersonWasTapped", (sender, person) =>
            {
                // The sender type is the search results page, and this check drops taps from such
                // a page bound to another view model, such as SearchResultScreenViewModel.
                if (sender.BindingContext != this)
                {
                    return;
                }
                pushDetailScreen(person);
            });
            //Commands
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _searchResultMoreCommand = new Command(RunSearchResultMore, () => CanRunSearchResultMore);

            //загружаем данные
            if (UserDAL.CurrentUserId > 0)
            {
                if (AppDataContext.Instance.SeenUsers != null)
                {
                    LoadedUsers = AppDataContext.Instance.SeenUsers;
                    // Paging goes on after the cached full pages; their ids are known, so none is
                    // added twice.
                    repeatedIds.UnionWith(loadedUsers.Select(u => u.Id));
                    currentPage = loadedUsers.Count / PageSize;
                    return;
                }

                currentPage = 0;
                UserDAL.GetSeenUsersAsync(SearchUsersCallback, currentPage++, PageSize);
            }
        }

        public override string Title
        {
            get { return "Просмотренные"; }
        }
    }
}
