/*
 * Keeps nearby users for a list screen, fetched from the server 20 at a time for the position that
 * Menu holds as prefixed strings. getScreen builds one static instance and, on each later call,
 * runs load, which for a signed-in member clears the list and hands over to GetNearUsers on the UI
 * thread. GetNearUsers shows AppDataContext.IntersectionsUsers when it is set, requests page 0
 * otherwise, and sets NotificationError when no coordinate can be read. RunSearchResultMore
 * requests later pages. Responses go to SearchUsersCallback, which adds users with unseen ids and
 * publishes a copy that the setter also caches.
 */
namespace TorteZa.ViewModels.UserListPages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Resources;
    using System.Windows.Input;

    using Newtonsoft.Json.Linq;

    using TorteZa.DAL;
    using TorteZa.Helpers;
    using TorteZa.Interfaces;
    using TorteZa.Models;
    using TorteZa.ViewModels.UserPagePages;
    using TorteZa.Views;
    using TorteZa.Views.UserListPages;

    using Xamarin.Forms;

    public class IntersectionsScreenViewModel : BaseViewModel, ITitle, IPageIsShownContainer, INotificationError
    {
        /// <summary>
        /// Assigned to NotificationError by GetNearUsers when neither coordinate can be read, and
        /// cleared once one can.
        /// </summary>
        private const string GeoDisabledNotification = "Не удалось получить данные геолокации. Возможные причины: выключен GPS или не предоставлены права на определение местоположения. Если вы только что включили GPS, то попробуйте подождать пару минут - возможно произошол сбой при пересылке данных.";
        /// <summary>
        /// Static, so one lock serves every instance; it covers the pending-request check in
        /// RunSearchResultMore and the whole callback.
        /// </summary>
        private static readonly object lockObject = new object();

        private static bool IsGeolocatorListenerStarted;

        private static IntersectionsScreenViewModel mpvm;

        private bool _isLoading;

        List<UserV1> loadedUsers = new List<UserV1>();

        private ICommand _menuCommand;
        private ICommand _searchResultMoreCommand;

        /// <summary>
        /// Next page to request; each request passes it and then increments it.
        /// </summary>
        private int currentPage = 0;

        /// <summary>
        /// Ids already in loadedUsers; the callback skips any user whose id is here, so it adds no
        /// user twice.
        /// </summary>
        HashSet<int> repeatedIds = new HashSet<int>();

        /// <summary>
        /// Set before a paged request and cleared by the callback; unlike IsLoading it raises no
        /// change notice.
        /// </summary>
        bool IsDataLoading = false;

        /// <summary>
        /// Null or empty hides the error; IsShowNotificationError is derived from it and has no
        /// field of its own.
        /// </summary>
        private string notificationError;


        IntersectionsScreenViewModel()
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

            // A new instance starts loading at once, so getScreen calls load only for an instance
            // it already holds.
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

        public bool IsShowNotificationError
        {
            get { return !string.IsNullOrEmpty(NotificationError); }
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

                // The cache gets its own copy, so in-place changes to loadedUsers leave it
                // untouched until the next assignment.
                AppDataContext.Instance.IntersectionsUsers = value.ToList();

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

        public string NotificationError
        {
            get
            {
                return this.notificationError;
            }
            set
            {
                if (this.notificationError == value)
                {
                    return;
                }

                this.notificationError = value;
                this.OnPropertyChanged();
                // The derived flag has no setter, so its change notice is raised here together
                // with the text's.
                this.OnPropertyChanged("IsShowNotificationError");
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

        public static IntersectionsScreenViewModel getScreen()
        {
            if (mpvm == null)
            {
                mpvm = new IntersectionsScreenViewModel();
            }
            else
            {
                // Each later visit clears the list and loads it again, from the cache or from page
                // 0.
                mpvm.load();
            }

            GetScreenParameter = null;
            return mpvm;
        }

        public override void RunSearchResultMore()
        {
            if (UserDAL.CurrentUserId > 0 && !IsDataLoading)
            {
                lock (lockObject)
                {
                    if (!IsDataLoading)
                    {
                        IsDataLoading = true;

                        IsLoading = true;

                        // Menu keeps each coordinate as text with a prefix, such as "La:" followed
                        // by the number; without the prefix the value is 0, and Double.Parse
                        // throws if the rest is not a number.
                        double posLatitude = Menu.PositionLatitude.StartsWith("La:")
                                    ? Double.Parse(Menu.PositionLatitude.Substring(3))
                                    : 0;

                        double posLongitude = Menu.PositionLongitude.StartsWith("Lo:")
                                    ? Double.Parse(Menu.PositionLongitude.Substring(3))
                                    : 0;

                        // Both coordinates must be non-zero here, so "La:55.7" with a longitude
                        // lacking "Lo:" sends nothing and just clears the flags.
                        if (posLatitude != 0 && posLongitude != 0)
                        {
                            // The current page of 20 users is requested and the counter moves on
                            // by one.
                            UserDAL.GetNearUsersAsync(this.SearchUsersCallback, UserDAL.CurrentUserId, posLatitude, posLongitude, this.currentPage++, 20);
                        }
                        else
                        {
                            // No request is made, so no callback clears the flags.
                            IsDataLoading = false;

                            IsLoading = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the list, ids, paging and loading flags; NotificationError and the position
        /// strings keep their values.
        /// </summary>
        public void clear()
        {
            this.IsLoading = false;
            this.IsDataLoading = false;
            this.currentPage = 0;

            this.repeatedIds.Clear();
            this.loadedUsers.Clear();

            this.LoadedUsers = this.loadedUsers.ToList();

        }

        public void load()
        {
            if (UserDAL.CurrentUserId > 0)
            {
                this.currentPage = 0;

                // Cleared in place, so the cache, held as a separate copy, survives and
                // GetNearUsers can still show it.
                this.loadedUsers.Clear();

                this.repeatedIds.Clear();

                // The position is read later on the UI thread, so load returns before any request
                // is sent or any error is set.
                this.GetNearUsers();

                IsGeolocatorListenerStarted = true;
            }
        }

        public void pushDetailScreen(UserV1 person)
        {
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), this.GetType());
        }

        public void remove(int id)
        {
            UserV1 user = null;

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

                this.repeatedIds.Remove(id);

                this.LoadedUsers = this.loadedUsers.ToList();
            }
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            MessagingCenter.Send(this, "MenuWasRun");
        }

        void GetNearUsers()
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    // With no latitude text yet and GPS on, Menu is asked for a position before
                    // the strings are read.
                    if (string.IsNullOrEmpty(Menu.PositionLatitude) && Menu.IsGpsEnabled())
                    {
                        Menu.GetPosition();
                    }

                    double posLatitude = Menu.PositionLatitude.StartsWith("La:")
                                            ? Double.Parse(Menu.PositionLatitude.Substring(3))
                                            : 0;

                    double posLongitude = Menu.PositionLongitude.StartsWith("Lo:")
                                                ? Double.Parse(Menu.PositionLongitude.Substring(3))
                                                : 0;


                    // Either non-zero coordinate is enough here; an earlier error is cleared
                    // before the list is shown or requested.
                    if (posLatitude != 0 || posLongitude != 0)
                    {
                        this.NotificationError = null;

                        // When a cached list exists, it is shown and no request is made, even
                        // though load just cleared the list. Paging goes on after its full pages,
                        // and its ids are known, so none of its users is added twice.
                        if (AppDataContext.Instance.IntersectionsUsers != null)
                        {
                            this.LoadedUsers = AppDataContext.Instance.IntersectionsUsers;

                            this.repeatedIds.UnionWith(this.loadedUsers.Select(u => u.Id));

                            this.currentPage = this.loadedUsers.Count / 20;

                            return;
                        }

                        this.currentPage = 0;

                        // Page 0 is requested and currentPage becomes 1; the response arrives in
                        // SearchUsersCallback.
                        UserDAL.GetNearUsersAsync(this.SearchUsersCallback, UserDAL.CurrentUserId, posLatitude, posLongitude, this.currentPage++, 20);
                    }
                    else
                    {
                        this.NotificationError = GeoDisabledNotification;
                    }
                });
         }

        // url'ы картинок вместе с некоторой другой информацией о пользователя передаются передаются в виде jsonResult
        void SearchUsersCallback(string jsonResult)
        {
            lock (lockObject)
            {

                if (jsonResult != null)
                {
                    // A lone user with Id 0 is the placeholder from an earlier null result,
                    // dropped before real users come in.
                    if (loadedUsers.Count == 1 && loadedUsers[0].Id == 0)
                    {
                        loadedUsers.RemoveAt(0);
                    }

                    // The result is a JSON array of user objects; a user whose id is already known
                    // is skipped.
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
                else if (this.loadedUsers.Count == 0)
                {
                    // A null result keeps the users loaded so far. With none, it first publishes a
                    // placeholder list, and the assignment after this block then replaces it with
                    // a copy of that placeholder list.
                    this.LoadedUsers = new List<UserV1> { new UserV1() };
                }

                // Publishing a copy passes the setter's reference check, so the cache is refreshed
                // and the view notified after every response.
                this.LoadedUsers = this.loadedUsers.ToList();

                // Cleared only after the list is published, so the next page cannot be requested
                // before this one is in.
                this.IsLoading = false;
                this.IsDataLoading = false;
            }
        }

        /// <summary>
        /// Plain auto-property from IPageIsShownContainer, with no change notice.
        /// </summary>
        public bool PageIsShown { get; set; }
        public override string Title
        {
            get
            {
                return "Люди рядом";
            }
        }
    }
}
