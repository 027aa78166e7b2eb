/*
 * Backs the online-users screen with one shared view model: getScreen builds it once and resets it
 * through reparent on later calls. Both paths fetch the active-search users. Then they either
 * reuse the online list cached in AppDataContext or request page 0, and RunSearchResultMore asks
 * for each further page. Pages arrive in SearchUsersCallback, which works under the static lock:
 * it skips ids already in repeatedIds, publishes a copy through LoadedUsers (which also refreshes
 * the cache) and clears the loading flags. Taps on a person come back through MessagingCenter and
 * open the person screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Models;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views.UserListPages;
using Xamarin.Forms;

namespace TorteZa.ViewModels.UserListPages
{
    public class OnlineTelerikScreenViewModel : BaseViewModel
    {
        /// <summary>
        /// The one instance handed out by getScreen; it lives between visits, so its lists and
        /// paging state persist until reparent resets them.
        /// </summary>
        static OnlineTelerikScreenViewModel ovm;
        /// <summary>
        /// Static, so all instances share one lock; it keeps the start of a page request from
        /// interleaving with the callback that appends results.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Shared source of random sort keys for shuffling the active-search users.
        /// </summary>
        private static readonly Random random = new Random();
        #region Коммандные свойства
        private ICommand _menuCommand;
        private bool _isLoading;
        public bool PageIsShown;
        private ICommand _searchCommand;
        private ICommand _wantHereCommand;
        private ICommand _searchResultMoreCommand;

        /// <summary>
        /// Zero-based number of the next page to request; each request sends the current value and
        /// then increments it.
        /// </summary>
        private int currentPage = 0;
        /// <summary>
        /// Users per online page, and also the divisor that turns a cached list length into the
        /// next page number.
        /// </summary>
        private readonly int PageSize = 100;
        /// <summary>
        /// Set by RunSearchResultMore and cleared by SearchUsersCallback, so no second request for
        /// a further page starts while one is outstanding.
        /// </summary>
        private bool IsDataLoading = false;
        #endregion
        #region Свойства

        private List<UserV1> _activeSearchUsers = new List<UserV1>();
        private List<UserV1> _nearUsers = new List<UserV1>();

        /// <summary>
        /// Людей на какие сделаны запросы
        /// </summary>
        public List<UserV1> ActiveSearchUsers
        {
            get { return _activeSearchUsers; }
            set
            {
                if (_activeSearchUsers == value) return;
                _activeSearchUsers = value;
                OnPropertyChanged();
            }
        }
        public bool CanRunMenu { get { return true; } }
        public bool CanRunSearch { get { return true; } }
        public bool CanRunSearchResultMore { get { return true; } }

        public bool CanRunWantHere { get { return true; } }

        /// <summary>
        /// Builds the signed-in user's picture from Menu.Me, where Gender 1 counts as a man. With
        /// no Menu.Me it gives the no-photo image with isMan false, and an empty Photo gives that
        /// gender's no-photo image. A Photo naming no_photo_moderation.png gives the
        /// awaiting-moderation image, and any other name goes through ImageHelper.GetImageUri160.
        /// The chosen string must be an absolute URI, or new Uri throws.
        /// </summary>
        public Uri ImgFilePath
        {
            get
            {
                string imgFilePath;
                if (Menu.Me != null)
                {
                    bool isMan = ((int) Menu.Me["Gender"]) == 1;
                    if (!String.IsNullOrEmpty((string) Menu.Me["Photo"]))
                    {
                        string name = ((string) Menu.Me["Photo"]);
                        if (name.Contains(@"no_photo_moderation.png"))
                        {
                            imgFilePath = Constant.ImagePathNoPhotoModeration(isMan);
                        }
                        else
                        {
                            imgFilePath = ImageHelper.GetImageUri160(name);
                        }
                    }
                    else
                    {
                        imgFilePath = Constant.ImagePathNoPhoto(isMan);
                    }
                }
                else
                {
                    imgFilePath = Constant.ImagePathNoPhoto(false);
                }
                return new Uri(imgFilePath);
            }
        }

        /// <summary>
        /// Raises the change on every set, even when the value is unchanged.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        public override string Title
        {
            get { return "Онлайн"; }
        }

        /// <summary>
        /// Ids of every user already in loadedUsers; SearchUsersCallback checks it so that
        /// overlapping pages add no user twice.
        /// </summary>
        HashSet<int> repeatedIds = new HashSet<int>();
        private List<UserV1> loadedUsers = new List<UserV1>();
        /// <summary>
        /// A different list reference stores a copy in AppDataContext.Instance.OnlineUsers for the
        /// next visit and raises the change on the main thread. The same reference does nothing,
        /// which is why callers assign loadedUsers.ToList().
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
                AppDataContext.Instance.OnlineUsers = loadedUsers.ToList();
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
        /// <summary>
        /// УЖЕ не НУЖНО! Людей онлайн, которые находятся близко к пользователю.
        /// </summary>
        public List<UserV1> NearUsers
        {
            get { return _nearUsers; }
            set
            {
                if (_nearUsers == value) return;
                _nearUsers = value;
                OnPropertyChanged();
            }
        }
        public ICommand SearchCommand
        {
            get { return _searchCommand; }
            set
            {
                if (_searchCommand == value)
                    return;
                _searchCommand = value;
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
        public ICommand WantHereCommand
        {
            get { return _wantHereCommand; }
            set
            {
                if (_wantHereCommand == value)
                    return;
                _wantHereCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        private OnlineTelerikScreenViewModel()
        {
            //Events
            MessagingCenter.Subscribe<OnlineTelerikScreenPage2, UserV1>(this, @"PersonWasTapped", (sender, person) =>
            {
                if (sender.BindingContext != this)
                {
                    return;
                }
                pushDetailScreen(person);
            });
            //Commands
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _searchCommand = new Command(RunSearch, () => CanRunSearch);
            _wantHereCommand = new Command(RunWantHere, () => CanRunWantHere);
            _searchResultMoreCommand = new Command(RunSearchResultMore, () => CanRunSearchResultMore);

            repeatedIds = new HashSet<int>();
            //загружаем данные

            if (UserDAL.CurrentUserId <= 0)
            {
                // With no signed-in user, nothing is requested and both lists keep their empty
                // start values.
                return;
            }
            // Active-search users load apart from paging; ActiveSearchUsersCallback replaces that
            // list when its reply comes.
            UserDAL.GetActiveSearchUsersAsync(ActiveSearchUsersCallback);
            // A cached list is shown as is; paging goes on after its full pages, and its ids are
            // in repeatedIds, so none of its users is added twice.
            if (AppDataContext.Instance.OnlineUsers != null)
            {
                LoadedUsers = AppDataContext.Instance.OnlineUsers;
                repeatedIds.UnionWith(loadedUsers.Select(u => u.Id));
                // For example, 250 cached users give page 2, so the next request fetches users 200
                // to 299, and the 50 already cached are skipped by id.
                currentPage = loadedUsers.Count / PageSize;
            }
            else
            {
                currentPage = 0;
                // Page 0 is requested, and currentPage is already 1 before the reply arrives.
                UserDAL.GetOnlineUsersAsync(SearchUsersCallback, 0, 0, currentPage++, PageSize);
            }
        }
        /// <summary>
        /// Returns the single instance, creating it on first use and otherwise resetting it through
        /// reparent so the screen reloads. The static GetScreenParameter is set to null because
        /// this screen takes no parameter.
        /// </summary>
        public static OnlineTelerikScreenViewModel getScreen()
        {
            if (ovm == null)
            {
                ovm = new OnlineTelerikScreenViewModel();
            }
            else
            {
                ovm.reparent();
            }
            BaseViewModel.GetScreenParameter = null;
            return ovm;
        }

        /// <summary>
        /// Repeats the constructor's loading on the existing instance after dropping the loaded
        /// users, the known ids and the page counter. The LoadedUsers setter gave AppDataContext a
        /// copy, not the list cleared here, so the cache read below is not emptied by this.
        /// </summary>
        void reparent()
        {
            currentPage = 0;
            loadedUsers.Clear();
            repeatedIds.Clear();
            if (UserDAL.CurrentUserId <= 0)
            {
                return;
            }
            UserDAL.GetActiveSearchUsersAsync(ActiveSearchUsersCallback);
            if (AppDataContext.Instance.OnlineUsers != null)
            {
                LoadedUsers = AppDataContext.Instance.OnlineUsers;
                repeatedIds.UnionWith(loadedUsers.Select(u => u.Id));
                currentPage = loadedUsers.Count / PageSize;
            }
            else
            {
                currentPage = 0;
                UserDAL.GetOnlineUsersAsync(SearchUsersCallback, 0, 0, currentPage++, PageSize);
            }
        }
        /// <summary>
        /// Requests the next online page. The flag is checked once without the lock as a cheap exit
        /// and again inside it, so of two calls racing here only one sends a request.
        /// SearchUsersCallback clears the flag when the page arrives.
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
                UserDAL.GetOnlineUsersAsync(SearchUsersCallback, 0, 0, currentPage++, PageSize);
            }
        }
        public void pushDetailScreen(UserV1 person)
        {
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), GetType());
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            // Announces that the menu opened over MessagingCenter, with an empty StringBuilder as
            // the message argument.
            MessagingCenter.Send(this, @"MenuWasRun", new StringBuilder());
        }

        public void RunSearch()
        {
            Navigation.NavigateTo(CommonPages.SearchScreenViewModel.getScreen(), GetType());
        }
        public void RunWantHere()
        {
            Navigation.NavigateTo(CommonPages.WantHereScreenViewModel.getScreen(), GetType());
        }

        /// <summary>
        /// Parses a JSON array of users and shuffles it by sorting on one random key per user, so
        /// the order changes on each load. A null reply keeps the previous list. In both cases a
        /// fresh copy goes to ActiveSearchUsers, since assigning the same reference would raise no
        /// change.
        /// </summary>
        private void ActiveSearchUsersCallback(string jsonResult)
        {
            if (jsonResult != null)
            {
                if (_activeSearchUsers.Count > 0 && _activeSearchUsers[0].Id == 0)
                    _activeSearchUsers.RemoveAt(0);
                var arr = Newtonsoft.Json.Linq.JArray.Parse(jsonResult);
                var users = new List<UserV1>();
                for (int i = 0; i < arr.Count; i++)
                {
                    users.Add(new UserV1((Newtonsoft.Json.Linq.JObject)arr[i]));
                }
                _activeSearchUsers = users.OrderBy(x => random.Next()).ToList();
            }
            ActiveSearchUsers = _activeSearchUsers.ToList();
        }

        /// <summary>
        /// Parses a JSON array of users into NearUsers in the order received.
        /// </summary>
        private void NearUsersCallback(string jsonResult)
        {
            var arr = Newtonsoft.Json.Linq.JArray.Parse(jsonResult);
            var users = new List<UserV1>();
            for (int i = 0; i < arr.Count; i++)
            {
                users.Add(new UserV1((Newtonsoft.Json.Linq.JObject)arr[i]));
            }
            NearUsers = users;
        }

        /// <summary>
        /// Appends one page of online users under the shared lock, so it cannot interleave with
        /// RunSearchResultMore starting the next request. A user whose Id is already in repeatedIds
        /// is skipped, so page overlap or a shifting online list adds nobody twice. Then it
        /// publishes a copy through LoadedUsers and clears both loading flags.
        /// </summary>
        private void SearchUsersCallback(string jsonResult)
        {
            lock (lockObject)//Блокируем
            {
                if (jsonResult != null)
                {
                    // A count of one with Id 0 is exactly the placeholder state, so a real list of
                    // users is never trimmed here.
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
                    // A null result, taken as a failed request, keeps the users loaded so far;
                    // with none, the list gets one placeholder user whose Id is treated as 0, and
                    // the next successful page removes it.
                    loadedUsers = new List<UserV1>(new[] {new UserV1(null)});
                }
                // A new list reference gets past the setter's same-reference check, so the view is
                // notified; from here on, loadedUsers refers to this copy.
                LoadedUsers = loadedUsers.ToList();
                IsDataLoading = false;
                IsLoading = false;
            }
        }
    }
}
