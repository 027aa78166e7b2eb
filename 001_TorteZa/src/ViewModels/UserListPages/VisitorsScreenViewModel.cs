/*
 * Shows the paged list of members who visited the signed-in user's page. getScreen hands out one
 * shared instance. Both the constructor and reparent start from the list cached in AppDataContext
 * when there is one, and otherwise request page 0 of 20 visitors. RunSearchResultMore fetches
 * further pages, and every reply lands in SearchUsersCallback, which skips known ids, publishes a
 * fresh copy of the list and sets or clears the empty-list notice. A shared lock and the
 * IsDataLoading flag keep at most one page request running at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.Interfaces;
using TorteZa.Models;
using TorteZa.Views.UserListPages;
using Xamarin.Forms;

namespace TorteZa.ViewModels.UserListPages
{
    public class VisitorsScreenViewModel : BaseViewModel, ITitle, INotificationError
    {
        #region Fields

        /// <summary>
        /// Shared instance handed out by getScreen.
        /// </summary>
        private static VisitorsScreenViewModel mpvm;
        private bool _isLoading;
        private ICommand _menuCommand;
        private ICommand _searchResultMoreCommand;
        /// <summary>
        /// Index of the next page to request; each request sends the current value and then
        /// advances it.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// Set while a page request is outstanding and cleared by SearchUsersCallback; it blocks a
        /// second request.
        /// </summary>
        private bool IsDataLoading;
        private string notificationError;
        /// <summary>
        /// Ids already in the list, so an overlapping page adds nobody twice.
        /// </summary>
        private readonly HashSet<int> repeatedIds = new HashSet<int>();

        #endregion Fields

        //Блокировка двойного нажатия

        private static readonly object lockObject = new object();

        #region Constructors

        private List<UserV1> loadedUsers = new List<UserV1>();

        private VisitorsScreenViewModel()
        {
            MessagingCenter.Subscribe<SearchResultScreenPage2, UserV1>(this, "PersonWasTapped",
                (sender, person) =>
                {
                    // All instances stay subscribed, so only the one bound to the tapped page
                    // reacts.
                    if (sender.BindingContext == this)
                        pushDetailScreen(person); //Переход на DetailScreen
                });
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _searchResultMoreCommand = new Command(RunSearchResultMore, () => CanRunSearchResultMore);
            // Without a signed-in user nothing is loaded and the list stays empty.
            if (UserDAL.CurrentUserId > 0)
            {
                if (AppDataContext.Instance.VisitorUsers != null)
                {
                    LoadedUsers = AppDataContext.Instance.VisitorUsers;
                    // Paging goes on after the cached full pages; their ids are known, so none is
                    // added twice.
                    repeatedIds.UnionWith(loadedUsers.Select(u => u.Id));
                    // For example, 45 cached visitors give page 2, and the first 5 visitors on
                    // that page are already known and skipped.
                    currentPage = loadedUsers.Count / 20;
                    return;
                }
                currentPage = 0;
                UserDAL.GetGuestUsersAsync(SearchUsersCallback, currentPage++, 20);
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// True whenever a notice text is set.
        /// </summary>
        public bool IsShowNotificationError => !string.IsNullOrEmpty(NotificationError);

        public string NotificationError
        {
            get { return notificationError; }
            set
            {
                if (notificationError == value)
                    return;
                notificationError = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsShowNotificationError));
            }
        }

        public bool CanRunMenu
        {
            get { return true; }
        }

        public bool CanRunSearchResultMore
        {
            get { return true; }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                // Always notifies, even when the value has not changed.
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        public List<UserV1> LoadedUsers
        {
            get { return loadedUsers; }
            // The same list reference is ignored, so a caller must pass a new list to get a
            // notice. The cache receives its own copy, and the notice is raised on the main
            // thread.
            set
            {
                if (loadedUsers == value)
                    return;
                loadedUsers = value;
                AppDataContext.Instance.VisitorUsers = value.ToList();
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

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reuses the shared instance, resetting it through reparent, and clears the static screen
        /// parameter.
        /// </summary>
        public static VisitorsScreenViewModel getScreen()
        {
            if (mpvm == null)
                mpvm = new VisitorsScreenViewModel();
            else
                mpvm.reparent();
            GetScreenParameter = null;
            return mpvm;
        }

        private void reparent()
        {
            currentPage = 0;
            // The list is cleared in place. The cache holds the separate copy made by the
            // LoadedUsers setter, so it survives and is read back below.
            loadedUsers.Clear();
            repeatedIds.Clear();
            if (UserDAL.CurrentUserId > 0)
            {
                if (AppDataContext.Instance.VisitorUsers != null)
                {
                    LoadedUsers = AppDataContext.Instance.VisitorUsers;
                    // Paging goes on after the cached full pages; their ids are known, so none is
                    // added twice.
                    repeatedIds.UnionWith(loadedUsers.Select(u => u.Id));
                    currentPage = loadedUsers.Count / 20;
                    return;
                }
                currentPage = 0;
                UserDAL.GetGuestUsersAsync(SearchUsersCallback, currentPage++, 20);
            }
        }

        public override void RunSearchResultMore()
        {
            // Checked outside the lock and again inside it, so two quick taps start only one
            // request.
            if (UserDAL.CurrentUserId > 0 && !IsDataLoading)
            {
                lock (lockObject)
                {
                    if (!IsDataLoading)
                    {
                        IsDataLoading = true;
                        IsLoading = true;
                        UserDAL.GetGuestUsersAsync(SearchUsersCallback, currentPage++, 20);
                    }
                }
            }
        }

        public void pushDetailScreen(UserV1 person)
        {
            // Opens the tapped member's screen with no screen parameter.
            Navigation.NavigateTo(UserPagePages.PersonScreenViewModel.getScreen(person), GetType(), null);
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            // Unlike the gift and payment screens, this sends no argument with MenuWasRun.
            MessagingCenter.Send(this, "MenuWasRun");
        }

        private void SearchUsersCallback(string jsonResult)
        {
            // Takes the same lock as RunSearchResultMore, so appending results and clearing the
            // flag never overlap the start of a new request.
            lock (lockObject)
            {
                if (jsonResult != null)
                {
                    // A single entry with Id 0 is the failure placeholder, and it gives way to
                    // real results.
                    if (loadedUsers.Count == 1 && loadedUsers[0].Id == 0)
                        loadedUsers.Clear();
                    var results = JArray.Parse(jsonResult);
                    for (var i = 0; i < results.Count; i++)
                    {
                        var userV1 = new UserV1((JObject)results[i]);
                        if (repeatedIds.Contains(userV1.Id))
                            continue;
                        loadedUsers.Add(userV1);
                        repeatedIds.Add(userV1.Id);
                    }
                }
                else if (loadedUsers.Count == 0)
                {
                    // A failed request keeps the visitors loaded so far; with none, one placeholder,
                    // so that neither the list nor its cache reads as "nobody visited".
                    loadedUsers = new List<UserV1> { new UserV1() };
                }
                // A copy, so the setter sees a new reference, notifies the view and refreshes the
                // cache.
                LoadedUsers = loadedUsers.ToList();
                // Because of the placeholder, an empty list here means a reply arrived with no new
                // visitors while none were loaded; for example, "[]" for the first page shows the
                // notice.
                if (loadedUsers.Count == 0)
                {
                    NotificationError =
                        "Вашу страницу пока никто не посещал, загрузите больше фотографий и воспользуйтесь поиском. Совсем скоро Вашей страницей заинтересуются.";
                }
                else
                {
                    NotificationError = null;
                }

                IsLoading = false;
                // Clearing the flag lets the next RunSearchResultMore request go out.
                IsDataLoading = false;
            }
        }

        #endregion Methods

        public override string Title => "Посетители";
    }
}
