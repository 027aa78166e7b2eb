/*
 * Keeps a paged list of the signed-in member's notifications for a Xamarin.Forms page, filled by
 * UserDAL callbacks that parse a JSON array into Notification objects. One static instance is
 * shared: getScreen creates it or reloads it from page 1, RunSearchResultMore asks for the next
 * page, a push message triggers a refresh handled by GetNotificationsUpdateCallback, and
 * ScheduleNotificationCallback swaps in a new list when the top item or its viewed state changes.
 * These callbacks share a set of seen IDs, the next page number, an end-of-data flag and three
 * loading flags, which they reset after handling a reply. Tapping a person on the page loads that
 * user and navigates to their screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;

using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Interfaces;
using TorteZa.Interfaces.Services;
using TorteZa.Models;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views.CommonPages;


namespace TorteZa.ViewModels.CommonPages
{
    public class NotificationsListViewModel : BaseViewModel, INotificationError
    {
        #region static
        /// <summary>
        /// The shared instance; getCurrentScreen returns it as is, so it stays null until getScreen
        /// has run once.
        /// </summary>
        private static NotificationsListViewModel cvm;
        
        public static NotificationsListViewModel getCurrentScreen()
        {
            return cvm;
        }

        /// <summary>
        /// Returns the single shared instance, creating it on first use and anew for another
        /// signed-in member; later calls reload the first page unless a load is already in flight.
        /// </summary>
        public static NotificationsListViewModel getScreen()
        {
            // A different signed-in member gets a fresh instance, whose constructor starts its own
            // first load, so one member's list is never shown to another.
            if (cvm == null || cvm.userId != UserDAL.CurrentUserId)
            {
                cvm = new NotificationsListViewModel();
            }
            else
            {
                // IsForbiddenLoadOnTimer is set before the request so that a push refresh or
                // another getScreen call won't start a second load meanwhile; the callback clears
                // it.
                if (UserDAL.CurrentUserId > 0 && !cvm.IsForbiddenLoadOnTimer)
                {
                    cvm.Mode = "all";
                    cvm.IsForbiddenLoadOnTimer = true;
                    // Paging starts again from the first page.
                    cvm.currentPage = 1;
                    cvm.stop = false;
                    UserDAL.GetUserNotificationsAsync(cvm.GetNotificationsCallback, UserDAL.CurrentUserId, cvm.currentPage, cvm.pageSize);
                }
            }
            GetScreenParameter = null;
            return cvm;
        }
        #endregion

        public string Mode { get; private set; } = "all";
        /// <summary>
        /// The member whose notifications this instance holds.
        /// </summary>
        private readonly int userId = UserDAL.CurrentUserId;
        /// <summary>
        /// The push handler refreshes the list only while this is true.
        /// </summary>
        public bool PageIsShown;
        public DateTime LastScrolledDate;
        private bool _isLoading;
        private NotificationsListViewModel()
        {
            // Several pages may send this message, so only the page whose BindingContext is this
            // instance leads to a user lookup.
            MessagingCenter.Subscribe<NotificationsScreenPage2, int>(this, 
                "PersonWasTapped", 
                (sender, personId) =>
                {
                    if (sender.BindingContext == this)
                    {
                        UserDAL.GetUserByIdAsync(GetPersonByIdCallback, personId, false);
                    }
                });

            // A push asks for the first pageSize items and sends the reply to
            // GetNotificationsUpdateCallback, which replaces the list instead of appending to it.
            MessagingCenter.Subscribe<CrossPushNotificationListener>(this, 
                "NotificationRecieved", 
                (sender) =>
                {
                    try
                    {
                        if (PageIsShown && !IsForbiddenLoadOnTimer)
                        {
                            IsForbiddenLoadOnTimer = true;
                            UserDAL.GetUserNotificationsAsync(GetNotificationsUpdateCallback, UserDAL.CurrentUserId, 0, pageSize);
                        }

                    }
                    catch (Exception) { 
                        IsDataLoading = false;
                        IsLoading = false;
                        IsForbiddenLoadOnTimer = false;
                    }

                    
                });

            // CanRunMenu always returns true, so the command can always run.
            _menuCommand = new Command(RunMenu, () => { return CanRunMenu; });
            // The userId field initializer has already run, so the first load uses the same member
            // ID this instance is keyed on.
            if (UserDAL.CurrentUserId> 0)
            {
                if (!IsForbiddenLoadOnTimer)
                {
                    Mode = "all";
                    IsForbiddenLoadOnTimer = true;
                    UserDAL.GetUserNotificationsAsync(GetNotificationsCallback, UserDAL.CurrentUserId, currentPage, pageSize);
                }
            }
            else
            {
                Navigation.MyDebug("Not logged in: " + UserDAL.CurrentUserId);
            }
        }

        #region properties
        public bool CanRunMenu
        {
            get
            {
                return true;
            }
        }

        List<Notification> _notifications;
        /// <summary>
        /// The getter creates an empty list on first read, so callbacks can read Count and index it
        /// without null checks. The setter raises a change only when a different list object is
        /// assigned, so callbacks build a new list instead of changing this one.
        /// </summary>
        public List<Notification> Notifications
        {
            get
            {
                if (_notifications == null)
                {
                    _notifications = new List<Notification>();
                }

                return _notifications;
            }
            set
            {
                if (_notifications != value)
                {
                    _notifications = value;

                    OnPropertyChanged("Notifications");
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this raises a change on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return this._isLoading;
            }

            set
            {
                this._isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        ICommand _menuCommand;
        public ICommand MenuCommand
        {
            get
            {
                return _menuCommand;
            }
            set
            {
                if (_menuCommand == value)
                    return;

                _menuCommand = value;
                OnPropertyChanged("MenuCommand");

            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Once the end has been reached, a copy of the list is assigned so bindings get a change
        /// notification without any request. New pages are guarded by IsDataLoading, which is
        /// separate from the guard used by getScreen and the push refresh.
        /// </summary>
        public override void RunSearchResultMore()
        {
            if (stop)
            {
                Notifications = Notifications.ToList();
                return;
            }

            try
            {             
                if (UserDAL.CurrentUserId > 0 && !IsDataLoading)
                {
                    IsDataLoading = true;
                    IsLoading = true;
                    UserDAL.GetUserNotificationsAsync(GetNotificationsCallback, UserDAL.CurrentUserId, currentPage, pageSize);
                }
            }
            catch (Exception err)
            {
                Logger.ShowError("RunSearchResultMore", err.Message);
            }
        }
        /// <summary>
        /// IDs already in the list. Items that show up again on a later page, for example because
        /// new ones pushed them down, are skipped.
        /// </summary>
        private readonly HashSet<string> _dictionaryOfNotifications = new HashSet<string>();//dictionary of notifications
        private readonly int pageSize = 20;
        /// <summary>
        /// The next page to request; it moves on only after a reply adds at least one new item.
        /// </summary>
        private int currentPage = 1;
        bool IsDataLoading = false;
        bool IsForbiddenLoadOnTimer = false;
        bool stop = false;//до конца страницы                   
        /// <summary>
        /// Handles the reply for the first load, for a getScreen reload and for each next page.
        /// </summary>
        public void GetNotificationsCallback(string callbackResult)
        {
			try 
            {
                var JsonResult = JArray.Parse(callbackResult);

                if (JsonResult.Count > 0)
                {
                    var tempNotifications = new List<Notification>();/// временный лист нотификаций для того, чтобы добавлялись постранично.
                    // The new page is appended to the existing items only past page 1, when the
                    // list isn't a lone entry with no positive OwnerId, and when the reply's first
                    // ID differs from the list's first. Otherwise the list restarts from this
                    // reply and the seen set is cleared. Example: currentPage 3, 40 items shown, a
                    // reply of 20 with a different top ID gives 40 plus the unseen new ones.
                    if (currentPage > 1 && Notifications.Count > 0
                        && (Notifications[0].OwnerId > 0 || Notifications.Count > 1)
                        && !Notifications[0].ID.Equals(JsonResult[0]["ID"].ToString()))
                    { tempNotifications.AddRange(Notifications); }
                    else
                        _dictionaryOfNotifications.Clear();
                    var addedToDictionary = 0;
                    foreach (var jToken in JsonResult)
                    {
                        // A non-object element makes this cast throw, and the catch then only
                        // resets the flags.
                        var notification = new Notification((JObject)jToken);
                        if (!_dictionaryOfNotifications.Contains(notification.ID))
                        {
                            tempNotifications.Add(notification);
                            _dictionaryOfNotifications.Add(notification.ID);
                            addedToDictionary++;
                        }
                    }
                    // If every item on the page was already seen, currentPage stays the same, so
                    // the next request asks for that page again.
                    if (addedToDictionary > 0)
                    {
                            currentPage++; 
                    }
                    Notifications = tempNotifications;
                
                }
                else
                {
                    // An empty page means the end of the data; RunSearchResultMore stops
                    // requesting pages once this is set, until a reload from the first page.
                    stop = true;
                    var tempNotifications = new List<Notification>();
                    // An empty reply past page 1 keeps what is shown; on page 1 it leaves an empty
                    // list.
                    if (currentPage > 1)
                        tempNotifications.AddRange(Notifications);
                    else
                        _dictionaryOfNotifications.Clear();
                    Notifications = tempNotifications;
                }

                
                // The loading flags are cleared here, and in the catch below when the reply can't
                // be read, so a failed page doesn't block later loads.
                IsDataLoading = false;
                IsLoading = false;
                IsForbiddenLoadOnTimer = false;

                // An empty list shows this message through IsShowNotificationError; any item
                // clears it.
                if (Notifications.Count == 0)
                {
                    NotificationError = "У Вас нет новых уведомлений. Пока вы можете загрузить фото и загляните сюда позднее.";
                }
                else
                    NotificationError = null;
            }
            catch (Exception err)
            {
                Logger.ShowError("GetNotificationsCallback", err.Message);
                IsDataLoading = false;
                IsLoading = false;
                IsForbiddenLoadOnTimer = false;
            }
            
        }


        /// <summary>
        /// Handles a push-triggered refresh, which always asks for the first page.
        /// </summary>
        public void GetNotificationsUpdateCallback(string callbackResult)
        {
            try
            {
                var JsonResult = JArray.Parse(callbackResult);

                if (JsonResult.Count > 0)
                {
                    var tempNotifications = new List<Notification>();
                    // A push-triggered refresh is dropped when the newest item on the server
                    // matches the one already at the top, so no reload and no sound happen for an
                    // unchanged list; the in-flight guard is still cleared.
                    if (Notifications.Count > 0)
                    {
                        if (Notifications[0].OwnerId > 0 || Notifications.Count > 1)
                        {
                            if (Notifications[0].ID.Equals(JsonResult[0]["ID"].ToString()))
                            { IsForbiddenLoadOnTimer = false; return; }

                        }
                    }
                    // A non-empty refresh replaces the list with the first server page, so the
                    // dedup set, paging and the end flag restart from page 1.
                    _dictionaryOfNotifications.Clear();
                    currentPage = 1;
                    stop = false;
                    var addedToDictionary = 0;
                    foreach (var jToken in JsonResult)
                    {
                        var notification = new Notification((JObject)jToken);
                        if (!_dictionaryOfNotifications.Contains(notification.ID))
                        {
                            tempNotifications.Add(notification);
                            _dictionaryOfNotifications.Add(notification.ID);
                            addedToDictionary++;
                        }
                    }
                    // The list is replaced outright, so items loaded from later pages are dropped
                    // until the user pages again.
                    Notifications = tempNotifications;
                    
                }
                else
                {
                    stop = true;
                    var tempNotifications = new List<Notification>();
                    if (currentPage > 1)
                        tempNotifications.AddRange(Notifications);
                    else
                        _dictionaryOfNotifications.Clear();
                    // An empty first page shows a single placeholder entry with only a
                    // Description, not an empty list.
                    if (tempNotifications.Count == 0)
                    {
                        tempNotifications.Add(new Notification() { Description = "Нет уведомлений" });
                    }
                    Notifications = tempNotifications;
                }

                

                IsDataLoading = false;
                IsLoading = false;
                IsForbiddenLoadOnTimer = false;
                // The sound plays after the list was replaced or the placeholder was set, but not
                // on the early return or when the reply can't be read.
                DependencyService.Get<ISystemSoundPlayer>().PlaySound();
            }
            catch (Exception err)
            {
                Logger.ShowError("GetNotificationsCallback", err.Message);
                IsDataLoading = false;
                IsLoading = false;
                IsForbiddenLoadOnTimer = false;
            }
            
        }
        /// <summary>
        /// Parses a single user object from the reply and opens that person's screen, recorded
        /// against this view model's type.
        /// </summary>
        public void GetPersonByIdCallback(string callbackResult)
        {
            var jsonResult = JObject.Parse(callbackResult);
            UserV1 result = new UserV1(jsonResult);
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(result), GetType());
        }

        public void pushDetailScreen(UserV1 person)
        {
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), GetType());
        }

        /// <summary>
        /// The same lookup as a tap on a person on the page; the reply goes to
        /// GetPersonByIdCallback.
        /// </summary>
        public void pushPersonScreen(int personId)
        {
            UserDAL.GetUserByIdAsync(GetPersonByIdCallback, personId, false);
        }

        /// <summary>
        /// After the menu opens, subscribers get a MenuWasRun message from this instance with an
        /// empty StringBuilder as its argument.
        /// </summary>
        public void RunMenu()
        {
            Navigation.ShowMenu();
            MessagingCenter.Send(this,
                "MenuWasRun",
                new StringBuilder());
        }

        /// <summary>
        /// Replaces the list with the first page from the reply, but only when the content at the
        /// top has changed; a reply that is empty or can't be read leaves the list as it is.
        /// </summary>
        public void ScheduleNotificationCallback(string callbackResult)
        {
            try
            {
                var JsonResult = JArray.Parse(callbackResult);
                if (JsonResult.Count > 0)
                {
                    var tempData = new List<Notification>();
                                                            
                    // The seen set is rebuilt from this reply whether or not the list is replaced
                    // below.
                    _dictionaryOfNotifications.Clear();
                    var addedToDictionary = 0;
                    foreach (var jToken in JsonResult)
                    {
                        var notification = new Notification((JObject)jToken);
                        if (!_dictionaryOfNotifications.Contains(notification.ID))
                        {
                            tempData.Add(notification);
                            _dictionaryOfNotifications.Add(notification.ID);
                            addedToDictionary++;
                        }
                    }
                    if (addedToDictionary > 0 && tempData.Count > 0)
                    {
                        // A change in the top item's ID, or in its IsViewed value (for example an
                        // item marked read), is enough to replace the list; an identical top item
                        // leaves it alone.
                        if (Notifications.Count == 0 || !tempData[0].ID.Equals(Notifications[0].ID) || !tempData[0].IsViewed.Equals(Notifications[0].IsViewed))
                        {
                            // The list assignment raises a property change that drives bindings,
                            // so it and the paging reset run on the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            { 
                                Notifications = tempData;
                                currentPage = 1;
                                stop = false;
                            }
                        );
                        }
                    }
                }
                
            }
            catch (Exception err)
            {
                Logger.ShowError("ScheduleNotificationCallback", err.Message);
            }
            finally
            {
                // The loading flags are cleared in finally, so both a replaced list and a failed
                // parse unblock later loads.
                IsForbiddenLoadOnTimer = false;
                IsDataLoading = false;
                IsLoading = false;
            }

        }


        #endregion
        #region INotificationError
        /// <summary>
        /// True whenever NotificationError holds text; the NotificationError setter raises a change
        /// for this property too, so the page's visibility binding follows it.
        /// </summary>
        public bool IsShowNotificationError
        {
            get { return !String.IsNullOrEmpty(NotificationError); }
        }

        private String notificationError;
        public String NotificationError
        {
            get
            {
                return notificationError;
            }

            set
            {
                if (notificationError != value)
                {
                    notificationError = value;
                    OnPropertyChanged("NotificationError");
                    OnPropertyChanged("IsShowNotificationError");
                }
            }
        }
        #endregion

       
        static bool IsTimerStarted = false;

    }
}
