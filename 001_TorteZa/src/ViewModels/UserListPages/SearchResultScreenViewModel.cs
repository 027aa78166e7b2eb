/*
 * Shows the results of a user search described by a SearchModel, through one shared view model
 * that getScreen creates once and otherwise re-targets through reparent. Each entry point either
 * reuses the results cached in AppDataContext or runs the search for page 0. RunSearchResultMore
 * then asks for the following pages with the same criteria. SearchUsersCallback appends users not
 * yet in repeatedIds under the static lock and publishes the list through LoadedUsers. It also
 * sets or clears NotificationError from the result count, and a model's IsFirstLoad flag decides
 * whether reparent discards the cache.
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
    public class SearchResultScreenViewModel : BaseViewModel, ITitle, INotificationError
    {
        /// <summary>
        /// The single instance returned by getScreen, kept between searches.
        /// </summary>
        static SearchResultScreenViewModel svm;
        /// <summary>
        /// Shared lock that keeps a page request from starting while a callback is appending
        /// results.
        /// </summary>
        private static readonly object lockObject = new object();
        #region Коммандные свойства
        private ICommand _menuCommand;
        private bool _isLoading = false;
        private ICommand _searchResultMoreCommand;
        #endregion
        #region Свойства
        /// <summary>
        /// Criteria sent with every page request; reparent replaces it with the new search.
        /// </summary>
        public SearchModel Model;
        /// <summary>
        /// Zero-based next page; each request sends it and then increments it.
        /// </summary>
        private int currentPage = 0;
        private bool IsDataLoading = false;
        private string notificationError;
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

        HashSet<int> repeatedIds = new HashSet<int>();
        private List<UserV1> loadedUsers = new List<UserV1>();
        /// <summary>
        /// Rebuilds the list from the assigned one, keeping only the first user of each Id, so ids
        /// 5, 7, 5 become 5, 7. The stored list is never the assigned reference. A copy goes to
        /// AppDataContext.Instance.SearchUsers, and the change is raised on the main thread.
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
                loadedUsers = new List<UserV1>();
                var ids = new HashSet<int>();
                foreach (var userV1 in value)
                {
                    if (ids.Contains(userV1.Id))
                    {
                        continue;
                    }
                    ids.Add(userV1.Id);
                    loadedUsers.Add(userV1);
                }
                AppDataContext.Instance.SearchUsers = loadedUsers.ToList();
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
        /// Creates the instance for the first search and afterwards re-targets it through reparent.
        /// The model becomes the static GetScreenParameter, which pushDetailScreen passes on when
        /// opening a person.
        /// </summary>
        public static SearchResultScreenViewModel getScreen(SearchModel model)
        {
            if (svm == null)
            {
                svm = new SearchResultScreenViewModel(model);
            }
            else
            {
                svm.reparent(model);
            }
            BaseViewModel.GetScreenParameter = model;
            return svm;
        }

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
                // Only the model's gender, age range, location ids and online and photo filters
                // vary; the other arguments are fixed, and the page number comes last.
                UserDAL.SearchUsersAsync(SearchUsersCallback, Model.SelectedGender, Model.AgeFrom, Model.AgeTo
                   , Model.SelectedCountryId, Model.SelectedRegionId, Model.SelectedCityId
                   , Model.IsOnlineOnly, Model.IsOnlyWithPhoto, 0, 0
                   , false, 0, 0, 0, 0, 0, currentPage++);
            }
        }
        public void pushDetailScreen(UserV1 person)
        {
            // Read before PersonScreenViewModel.getScreen is called, so what is passed on is the
            // value from before that call, the search model stored by getScreen.
            var model = GetScreenParameter;
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), GetType(), model);
        }
        /// <summary>
        /// Points the screen at a new search. A model on its first load discards the cached
        /// results, so the new criteria are searched from page 0. The flag is then cleared, so
        /// reopening with the same model reuses the cache. IsDataLoading is set before the first
        /// request, so RunSearchResultMore cannot ask for page 1 until page 0 has come back.
        /// </summary>
        public void reparent(SearchModel model)
        {
            Model = model;
            if (model.IsFirstLoad)
            {
                AppDataContext.Instance.SearchUsers = null;
            }
            model.IsFirstLoad = false;
            currentPage = 0;
            loadedUsers.Clear();
            repeatedIds.Clear();
            if (AppDataContext.Instance.SearchUsers != null)
            {
                LoadedUsers = AppDataContext.Instance.SearchUsers;
                // Paging goes on after the cached full pages of 20; their ids are known.
                repeatedIds.UnionWith(loadedUsers.Select(u => u.Id));
                // For example, 45 cached users give page 2, which covers users 40 to 59; users 40
                // to 44 are already known and are skipped.
                currentPage = loadedUsers.Count / 20;
                return;
            }
            currentPage = 0;
            IsDataLoading = true;
            IsLoading = true;
            UserDAL.SearchUsersAsync(SearchUsersCallback, model.SelectedGender, model.AgeFrom, model.AgeTo
               , model.SelectedCountryId, model.SelectedRegionId, model.SelectedCityId
               , model.IsOnlineOnly, model.IsOnlyWithPhoto, 0, 0
               , false, 0, 0, 0, 0, 0, currentPage++);
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            MessagingCenter.Send(this, @"MenuWasRun");
        }

        /// <summary>
        /// Appends one page under the shared lock, skipping ids in repeatedIds and replacing a lone
        /// Id 0 placeholder, then clears the flags and publishes a copy. The message is set after
        /// the lock from the final count. An empty array with nothing loaded leaves zero users and
        /// shows the message. A null reply with nothing loaded leaves the placeholder, so the count
        /// is 1 and the message is cleared.
        /// </summary>
        private void SearchUsersCallback(string jsonResult)
        {
            lock (lockObject)
            {
                if (jsonResult != null)
                {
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
                    // A failed request leaves the users loaded so far; with none, one placeholder.
                    loadedUsers = new List<UserV1>(new[] {new UserV1(null)});
                }
                IsLoading = false;
                IsDataLoading = false;
                LoadedUsers = loadedUsers.ToList();
            }
            if (LoadedUsers.Count == 0)
            {
                NotificationError = @"Никого не удалось найти по заданым критериям поиска.";
            }
            else
            {
                NotificationError = null;
            }
        }

        /// <summary>
        /// Listens only to taps from SearchResultScreenPage2 pages bound to this instance and sets
        /// up the commands. With a signed-in user it loads from the cache or from page 0. It does
        /// not read IsFirstLoad, so any cached results are shown as they are.
        /// </summary>
        private SearchResultScreenViewModel(SearchModel model)
        {
            //Events
            MessagingCenter.Subscribe<SearchResultScreenPage2, UserV1>(this, @"PersonWasTapped", (sender, person) =>
            {
                if (sender.BindingContext != this)
                {
                    return;
                }
                pushDetailScreen(person);
            });
            Model = model;
            //Commands
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _searchResultMoreCommand = new Command(RunSearchResultMore, () => CanRunSearchResultMore);

            //загружаем данные
            if (UserDAL.CurrentUserId > 0)
            {
                if (AppDataContext.Instance.SearchUsers != null)
                {
                    LoadedUsers = AppDataContext.Instance.SearchUsers;
                    // Paging goes on after the cached full pages of 20; their ids are known.
                    repeatedIds.UnionWith(loadedUsers.Select(u => u.Id));
                    currentPage = loadedUsers.Count / 20;
                    return;
                }

                currentPage = 0;
                IsDataLoading = true;
                IsLoading = true;
                UserDAL.SearchUsersAsync(SearchUsersCallback, model.SelectedGender, model.AgeFrom, model.AgeTo
                    , model.SelectedCountryId, model.SelectedRegionId, model.SelectedCityId
                    , model.IsOnlineOnly, model.IsOnlyWithPhoto, 0, 0
                    , false, 0, 0, 0, 0, 0, currentPage++);
            }
        }

        public override string Title
        {
            get { return "Поиск"; }
        }

        /// <summary>
        /// Setting a different message also raises IsShowNotificationError, which is derived from
        /// it.
        /// </summary>
        public string NotificationError
        {
            get { return notificationError; }
            set
            {
                if (notificationError == value)
                {
                    return;
                }
                notificationError = value;
                OnPropertyChanged();
                OnPropertyChanged(@"IsShowNotificationError");
            }
        }

        public bool IsShowNotificationError
        {
            get { return !String.IsNullOrEmpty(NotificationError); }
        }
    }
}
