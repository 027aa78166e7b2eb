/*
 * Keeps users from the popularity ranking request for a list screen, paged with the guys and girls
 * of each response interleaved. getScreen builds one static instance, and the constructor fills it
 * from AppDataContext.PopularUsers or by requesting page 0. Each later getScreen call runs
 * reparent, which resets paging, clears the list and does the same again. RunSearchResultMore
 * requests the next page while none is pending, and SearchUsersCallback merges each response by id
 * and publishes a copy that the setter also caches.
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
    
    public class MostPopularScreenViewModel : BaseViewModel, ITitle
    {
        /// <summary>
        /// Static, so one lock serves every instance; it covers the check in RunSearchResultMore
        /// and the whole callback.
        /// </summary>
        static readonly object lockObject = new object();

        private static MostPopularScreenViewModel mpvm;

        private bool _isLoading;
        
        List<UserV1> loadedUsers = new List<UserV1>();
        
        private ICommand _menuCommand;
        private ICommand _searchResultMoreCommand;

        /// <summary>
        /// Next page to request; each request passes it and then increments it.
        /// </summary>
        private int currentPage = 0;

        /// <summary>
        /// Ids already in loadedUsers; the callback skips any user whose id is here.
        /// </summary>
        HashSet<int> repeatedIds = new HashSet<int>();
        
        bool IsDataLoading = false;


        MostPopularScreenViewModel()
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
                if (AppDataContext.Instance.PopularUsers != null)
                {
                    LoadedUsers = AppDataContext.Instance.PopularUsers;
                    // Paging goes on after the cached pages, of up to 10 guys and 10 girls each,
                    // and their ids are known, so none of their users is added twice.
                    this.repeatedIds.UnionWith(this.loadedUsers.Select(u => u.Id));
                    // Example: 28 cached users, 20 with Gender set and 8 without, give max(20, 8)
                    // / 10 = 2, so page 2 is asked for next.
                    this.currentPage = Math.Max(this.loadedUsers.Count(u => u.Gender), this.loadedUsers.Count(u => !u.Gender)) / 10;
                    return;
                }

                currentPage = 0;

                // Page 0 is requested and currentPage becomes 1.
                UserDAL.GetPopularUsersAsync(this.SearchUsersCallback, false, false, this.currentPage++);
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
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                OnPropertyChanged();
            }
        }

        public List<UserV1> LoadedUsers
        {
            get
            {
                return this.loadedUsers;
            }
            set
            {
                if (this.loadedUsers == value) return;
                this.loadedUsers = value;

                // The cache gets its own copy, so clearing loadedUsers in place in reparent leaves
                // it intact.
                AppDataContext.Instance.PopularUsers = value.ToList();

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

        public static MostPopularScreenViewModel getScreen()
        {
            if (mpvm == null)
            {
                mpvm = new MostPopularScreenViewModel();
            }
            else
            {
                // Each later visit rebuilds the list from the cache or from page 0.
                mpvm.reparent();
            }

            GetScreenParameter = null;
            return mpvm;
        }

        void reparent()
        {
            // Reset first; the cache branch then sets it from the cached counts, and the request
            // branch sets it to 0 again before sending.
            this.currentPage = 0;

            this.loadedUsers.Clear();

            this.repeatedIds.Clear();

            if (UserDAL.CurrentUserId > 0)
            {
                if (AppDataContext.Instance.PopularUsers != null)
                {
                    this.LoadedUsers = AppDataContext.Instance.PopularUsers;
                    // Paging goes on after the cached pages, of up to 10 guys and 10 girls each,
                    // and their ids are known, so none of their users is added twice.
                    this.repeatedIds.UnionWith(this.loadedUsers.Select(u => u.Id));
                    this.currentPage = Math.Max(this.loadedUsers.Count(u => u.Gender), this.loadedUsers.Count(u => !u.Gender)) / 10;
                    return;
                }

                currentPage = 0;

                UserDAL.GetPopularUsersAsync(this.SearchUsersCallback, false, false, this.currentPage++);
            }
        }

        public override void RunSearchResultMore()
        {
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

                        UserDAL.GetPopularUsersAsync(this.SearchUsersCallback, false, false, this.currentPage++);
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
                    if (this.loadedUsers.Count == 1 && this.loadedUsers[0].Id == 0)
                    {
                        this.loadedUsers.RemoveAt(0);
                    }

                    // The result is a JSON object whose Guys and Girls entries are arrays of user
                    // objects; both are parsed from the same text.
                    var guys = (JArray)JObject.Parse(jsonResult)["Guys"];
                    var girls = (JArray)JObject.Parse(jsonResult)["Girls"];
                    // Girls and Guys are interleaved in pairs, girls first. With 4 girls and 4
                    // guys the 8 steps give Girls 0, Girls 1, Guys 0, Guys 1, Girls 2, Girls 3,
                    // Guys 2, Guys 3. The loop runs four steps for every two entries of the longer
                    // array, so the rest of the longer one follows when the shorter runs out.
                    for (int i = 0; i < (Math.Max(guys.Count, girls.Count) + 1) / 2 * 4; i++)
                    {
                        // Steps 0 and 1 of each group of four read girls and steps 2 and 3 read
                        // guys; pair picks which two entries, inPair which of them.
                        var source = i % 4 < 2 ? girls : guys;

                        int pair = i / 4;

                        int inPair = i % 2;

                        // Example: i = 9 gives pair 2 and inPair 1, so index 5 of girls; i = 11
                        // gives index 5 of guys.
                        int index = pair * 2 + inPair;

                        // With 1 girl and 3 guys the loop runs 8 steps; girls indexes 1, 2 and 3
                        // are past the end, so the order is Girls 0, Guys 0, Guys 1, Guys 2.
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
                    // A null response keeps the users loaded so far; with none, it publishes a
                    // one-placeholder list.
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
                return "Самые популярные";
            }
        }
    }
}
