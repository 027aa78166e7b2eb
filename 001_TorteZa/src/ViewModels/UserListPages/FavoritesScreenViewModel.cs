/*
 * Keeps the signed-in member's favourite users for a list screen, fetched from the server 20 at a
 * time. getScreen hands out one static instance and builds a new one when the signed-in member
 * changes. The constructor and load send the first request and RunSearchResultMore sends later
 * ones, all answered in SearchUsersCallback. That callback adds users with unseen ids and
 * publishes a copy of the list. Each published copy is also stored in
 * AppDataContext.FavoriteUsers, and load shows that cache instead of asking the server whenever it
 * is set.
 */
namespace TorteZa.ViewModels.UserListPages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using Newtonsoft.Json.Linq;

    using TorteZa.DAL;
    using TorteZa.Helpers;
    using TorteZa.Interfaces;
    using TorteZa.Models;
    using TorteZa.ViewModels.UserPagePages;
    using TorteZa.Views.UserListPages;

    using Xamarin.Forms;



    public class FavoritesScreenViewModel : BaseViewModel, ITitle
    {
        /// <summary>
        /// Static, so one lock serves every instance; it covers the pending-request check in
        /// RunSearchResultMore and the whole of SearchUsersCallback.
        /// </summary>
        private static readonly object lockObject = new object();

        private static FavoritesScreenViewModel mpvm;

        /// <summary>
        /// Lets the first load or RunSearchResultMore call past the no-growth check, where
        /// usersBeforeLoad and the list count are both still 0.
        /// </summary>
        bool isFirstLoad = true;

        private bool _isLoading;

        List<UserV1> loadedUsers = new List<UserV1>();

        private ICommand _menuCommand;
        private ICommand _searchResultMoreCommand;

        /// <summary>
        /// Next page to request; each request passes it and then increments it, so page 0 goes
        /// first.
        /// </summary>
        private int currentPage = 0;

        /// <summary>
        /// Ids already in loadedUsers; the callback skips any user whose id is here, and remove
        /// takes the id out again.
        /// </summary>
        HashSet<int> repeatedIds = new HashSet<int>();

        bool IsDataLoading = false;

        /// <summary>
        /// The member whose favourites this instance holds.
        /// </summary>
        private readonly int userId = UserDAL.CurrentUserId;

        /// <summary>
        /// List count when the last callback began; if it still equals the count, that page added
        /// nobody and further loads stop.
        /// </summary>
        int usersBeforeLoad;

        FavoritesScreenViewModel()
        {
            MessagingCenter.Subscribe<SearchResultScreenPage2, UserV1>(
                this,
                "PersonWasTapped",
                (sender, person) =>
                {
                    // Every page of this type sends this message, so taps from a page bound to
                    // another view model are ignored.
                    if (sender.BindingContext == this)
                {
                    this.pushDetailScreen(person);
                }
            },
                null);

            this._menuCommand = new Command(this.RunMenu, () => this.CanRunMenu);

            this._searchResultMoreCommand = new Command(this.RunSearchResultMore, () => this.CanRunSearchResultMore);

            this.load();
        }

        public bool CanRunMenu
        {
            get
            {
                return true;
            }
        }

        public bool CanRunSearchResultMore
        {
            get
            {
                return true;
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        public List<UserV1> LoadedUsers
        {
            get { return loadedUsers; }
            set
            {
                if (loadedUsers == value) return;
                loadedUsers = value;

                // The cache gets its own copy, so in-place changes to loadedUsers reach it only
                // through the next assignment.
                AppDataContext.Instance.FavoriteUsers = value.ToList();

                // The change notice is queued to the UI thread whichever thread runs the setter,
                // so bindings see it only after the setter returns.
                Device.BeginInvokeOnMainThread(() => { this.OnPropertyChanged(); });
            }
        }

        public ICommand MenuCommand
        {
            get
            {
                return this._menuCommand;
            }
            set
            {
                if (this._menuCommand == value)
                {
                    return;
                }

                this._menuCommand = value;
                this.OnPropertyChanged();
            }
        }

        public ICommand SearchResultMoreCommand
        {
            get
            {
                return this._searchResultMoreCommand;
            }
            set
            {
                if (this._searchResultMoreCommand == value)
                {
                    return;
                }

                this._searchResultMoreCommand = value;
                this.OnPropertyChanged();
            }
        }

        public static FavoritesScreenViewModel getScreen()
        {
            // The first call, and the first for another signed-in member, builds the instance and
            // loads it. Later calls reload only when the list is empty.
            if (mpvm == null || mpvm.userId != UserDAL.CurrentUserId)
            {
                mpvm = new FavoritesScreenViewModel();
            }
            else
            {
                if (mpvm.LoadedUsers.Count == 0)
                {
                    mpvm.load();
                }
            }

            GetScreenParameter = null;
            return mpvm;
        }

        public override void RunSearchResultMore()
        {
            // Example: a callback that started and ended with 40 users sets usersBeforeLoad to 40,
            // so no more pages are asked for; clear drops the count to 0 and lets requests resume.
            if (!isFirstLoad && usersBeforeLoad == loadedUsers.Count)
            {
                return;
            }

            isFirstLoad = false;

            // The flag is read without the lock to skip locking while a request is pending, then
            // again under it, since another caller may have set it in between.
            if (UserDAL.CurrentUserId > 0 && !IsDataLoading)
            {
                lock (lockObject)
                {
                    if (!IsDataLoading)
                    {
                        IsDataLoading = true;

                        IsLoading = true;

                        UserDAL.GetFavoriteUsersAsync(this.SearchUsersCallback, this.currentPage++, 20);
                    }
                }
            }
        }

        public void clear()
        {
            this.IsLoading = false;
            this.IsDataLoading = false;
            this.currentPage = 0;

            this.repeatedIds.Clear();
            this.loadedUsers.Clear();

            // The list was cleared in place, so a new copy is assigned to get past the reference
            // check and notify the view; the cached copy is dropped so that the next load asks the
            // server.
            this.LoadedUsers = this.loadedUsers.ToList();
            AppDataContext.Instance.FavoriteUsers = null;
        }

        public void load()
        {
            // When the last callback added nobody, load stops here, unless both counts are 0:
            // nothing has arrived yet, so paging restarts at page 0 and the request is sent again.
            if (!isFirstLoad && usersBeforeLoad == loadedUsers.Count)
            {
                if (usersBeforeLoad==0 && loadedUsers.Count==0)
                {
                    currentPage = 0;
                }
                else
                {
                    return;
                }
            }

            isFirstLoad = false;

            if (UserDAL.CurrentUserId > 0)
            {

                // A cached list is shown as it is, and no request is sent. Paging goes on after
                // its full pages, and its ids are known, so none of its users is added twice.
                if (AppDataContext.Instance.FavoriteUsers != null)
                {
                    this.LoadedUsers = AppDataContext.Instance.FavoriteUsers;
                    this.repeatedIds.UnionWith(this.loadedUsers.Select(u => u.Id));
                    // Example: 45 cached users give 45 / 20 = 2, so the next request is page 2,
                    // and any users it repeats are skipped by id.
                    this.currentPage = this.loadedUsers.Count / 20;
                    return;
                }

                currentPage = 0;

                UserDAL.GetFavoriteUsersAsync(this.SearchUsersCallback, this.currentPage++, 20);
            }
        }

        public void pushDetailScreen(UserV1 person)
        {
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), this.GetType());
        }

        // удаленике с данного экрана пользователей, добавленных в избранное
        public void remove(int id)
        {
            UserV1 user = null;

            // The whole list is scanned, so with a repeated id the last match is the one removed.
            foreach (var person in this.loadedUsers)
            {
                if (person.Id == id)
                {
                    user = person;
                }
            }

            if(user != null)
            {
                this.loadedUsers.Remove(user);

                // Dropping the id lets a later page add this user again.
                this.repeatedIds.Remove(id);

                this.LoadedUsers = this.loadedUsers.ToList();
            }
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            MessagingCenter.Send(this, "MenuWasRun");
        }

        void SearchUsersCallback(string jsonResult)
        {
            lock (lockObject)
            {
                // Taken before this page is added, so load and RunSearchResultMore can tell from
                // it whether the page added anyone.
                this.usersBeforeLoad = this.loadedUsers.Count;

                if (jsonResult != null)
                {
                    // A lone user with Id 0 is the placeholder from an earlier null result,
                    // dropped before real users come in.
                    if (loadedUsers.Count == 1 && loadedUsers[0].Id == 0)
                    {
                        loadedUsers.RemoveAt(0);
                    }

                    // The result is a JSON array of user objects; a user whose id is already known
                    // is skipped, so overlapping pages add no duplicates.
                    var respons = JArray.Parse(jsonResult);

                    for (int i = 0; i < respons.Count; i++)
                    {
                        var user = new UserV1((JObject)respons[i]);

                        if (!this.repeatedIds.Contains(user.Id))
                        {
                            this.loadedUsers.Add(user);

                            this.repeatedIds.Add(user.Id);
                        }
                    }
                }
                else if (loadedUsers.Count == 0)
                {
                    // A null result keeps the users loaded so far; with none, the list gets one
                    // placeholder user.
                    loadedUsers = new List<UserV1>() { new UserV1() };
                }

                this.LoadedUsers = this.loadedUsers.ToList();

                // Cleared only after the list is published, so the next page cannot be requested
                // before this one is in.
                this.IsLoading = false;
                this.IsDataLoading = false;
            }
        }

        public override string Title
        {
            get
            {
                return "Избранные";
            }
        }
    }
}
