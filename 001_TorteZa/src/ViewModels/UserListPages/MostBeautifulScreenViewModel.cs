/*
 * Keeps users from the beauty ranking request for a list screen, paged with the guys and girls of
 * each response interleaved. getScreen builds one static instance, and the constructor fills it
 * from AppDataContext.BeautifulUsers or by requesting page 0. Each later getScreen call runs
 * reparent, which clears the list and does the same again. RunSearchResultMore requests the next
 * page while none is pending, and SearchUsersCallback merges each response by id and publishes a
 * copy that the setter also caches.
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

    class MostBeautifulScreenViewModel : BaseViewModel, ITitle
    {
        /// <summary>
        /// Static, so one lock serves every instance; it covers the check in RunSearchResultMore
        /// and the whole callback.
        /// </summary>
        static readonly object lockObject = new object();

        private static MostBeautifulScreenViewModel mbvm;

        private bool _isLoading;

        List<UserV1> loadedUsers = new List<UserV1>();

        private ICommand _menuCommand;
        private ICommand _searchResultMoreCommand;

        /// <summary>
        /// Next page to request; each request passes it and then increments it, starting from 0.
        /// </summary>
        private int currentPage;

        /// <summary>
        /// Ids already in loadedUsers; the callback skips any user whose id is here.
        /// </summary>
        HashSet<int> repeatedIds = new HashSet<int>();

        bool IsDataLoading = false;


        MostBeautifulScreenViewModel()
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

            if (UserDAL.CurrentUserId > 0)
            {
                if (AppDataContext.Instance.BeautifulUsers != null)
                {
                    LoadedUsers = AppDataContext.Instance.BeautifulUsers;
                    // Paging goes on after the cached pages, of up to 10 guys and 10 girls each,
                    // and their ids are known, so none of their users is added twice.
                    this.repeatedIds.UnionWith(this.loadedUsers.Select(u => u.Id));
                    // Example: 23 cached users, 13 with Gender set and 10 without, give max(13,
                    // 10) / 10 = 1, so the next request is page 1.
                    this.currentPage = Math.Max(this.loadedUsers.Count(u => u.Gender), this.loadedUsers.Count(u => !u.Gender)) / 10;
                    return;
                }

                currentPage = 0;

                // Page 0 is requested and currentPage becomes 1.
                UserDAL.GetBeautyUsersAsync(this.SearchUsersCallback, false, false, this.currentPage++);
            }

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
            get
            {
                return loadedUsers;
            }
            set
            {
                if (loadedUsers == value)
                {
                    return;
                }

                loadedUsers = value;

                // The cache gets its own copy, so clearing loadedUsers in place in reparent leaves
                // it intact.
                AppDataContext.Instance.BeautifulUsers = value.ToList();

                // The change notice is queued to the UI thread whichever thread runs the setter.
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

        public static MostBeautifulScreenViewModel getScreen()
        {
            if (mbvm == null)
            {
                mbvm = new MostBeautifulScreenViewModel();
            }
            else
            {
                // Each later visit rebuilds the list from the cache or from page 0.
                mbvm.reparent();
            }

            GetScreenParameter = null;
            return mbvm;
        }

        void reparent()
        {
            // currentPage is not reset here: a cached list sets it, and a fresh request below
            // starts it at 0.
            this.loadedUsers.Clear();
            this.repeatedIds.Clear();

            if (UserDAL.CurrentUserId > 0)
            {
                if (AppDataContext.Instance.BeautifulUsers != null)
                {
                    LoadedUsers = AppDataContext.Instance.BeautifulUsers;
                    // Paging goes on after the cached pages, of up to 10 guys and 10 girls each,
                    // and their ids are known, so none of their users is added twice.
                    this.repeatedIds.UnionWith(this.loadedUsers.Select(u => u.Id));
                    this.currentPage = Math.Max(this.loadedUsers.Count(u => u.Gender), this.loadedUsers.Count(u => !u.Gender)) / 10;
                    return;
                }

                currentPage = 0;

                UserDAL.GetBeautyUsersAsync(this.SearchUsersCallback, false, false, this.currentPage++);
            }
        }

        public override void RunSearchResultMore()
        {
            // The flag is read without the lock to skip locking while a request is pending, then
            // again under it; no check here stops paging once a page brings nobody new.
            if (UserDAL.CurrentUserId > 0 && !IsDataLoading)
            {
                lock (lockObject)
                {
                    if (!IsDataLoading)
                    {
                        IsDataLoading = true;
                        IsLoading = true;

                        UserDAL.GetBeautyUsersAsync(this.SearchUsersCallback, false, false, this.currentPage++);
                    }
                }
            }
        }

        public void pushDetailScreen(UserV1 person)
        {
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), this.GetType());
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
                if (jsonResult != null)
                {
                    // A lone user with Id 0 is the placeholder from an earlier null result,
                    // dropped first.
                    if (loadedUsers.Count == 1 && loadedUsers[0].Id == 0)
                    {
                        loadedUsers.RemoveAt(0);
                    }

                    // The result is a JSON object whose Guys and Girls entries are arrays of user
                    // objects; both are parsed from the same text.
                    var guys = (JArray)JObject.Parse(jsonResult)["Guys"];
                    var girls = (JArray)JObject.Parse(jsonResult)["Girls"];

                    // The lists are interleaved two at a time, Girls first. Index is (i/4)*2 +
                    // i%2, so i = 0..7 gives Girls 0, Girls 1, Guys 0, Guys 1, Girls 2, Girls 3,
                    // Guys 2, Guys 3. The loop runs four steps for every two entries of the
                    // longer array. With 3 girls and 5 guys it runs 12 steps and shows Girls 0,
                    // Girls 1, Guys 0, Guys 1, Girls 2, Guys 2, Guys 3, Guys 4.
                    for (int i = 0; i < (Math.Max(guys.Count, girls.Count) + 1) / 2 * 4; i++)
                    {
                        // Within each group of four steps, the first two read girls and the last
                        // two read guys.
                        var source = i % 4 < 2 ? girls : guys;

                        int pair = i / 4;

                        int inPair = i % 2;

                        // Example: i = 6 gives pair 1 and inPair 0, so index 2 of guys; i = 5
                        // gives pair 1 and inPair 1, so index 3 of girls.
                        int index = pair * 2 + inPair;

                        // Steps past the end of the shorter array add nothing, so the rest of the
                        // longer one follows on its own.
                        if (index < source.Count)
                        {
                            var person = new UserV1((JObject)source[index]);

                            // A user already shown on an earlier page is skipped by id.
                            if (!this.repeatedIds.Contains(person.Id))
                            {
                                this.loadedUsers.Add(person);
                                this.repeatedIds.Add(person.Id);
                            }
                        }
                    }
                }
                else if (this.loadedUsers.Count == 0)
                {
                    // A null result keeps the users loaded so far; with none, one placeholder.
                    this.LoadedUsers = new List<UserV1> { new UserV1() };
                }

                // Publishing a copy passes the setter's reference check, so the cache is refreshed
                // and the view notified.
                this.LoadedUsers = this.loadedUsers.ToList();

                // Cleared only after the list is published, so the next page waits for this one.
                this.IsLoading = false;
                this.IsDataLoading = false;
            }
        }

        public override string Title
        {
            get
            {
                return "Самые красивые";
            }
        }
    }
}
