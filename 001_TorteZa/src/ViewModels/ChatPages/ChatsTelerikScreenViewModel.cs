/*
 * Loads the signed-in member's conversation list in pages of 20 through MailDAL.InboxAsync and
 * exposes it as Chats, along with filter, menu and action commands. Paging goes through
 * RunSearchResultMore and then MailInboxCallback, which appends to the current list. The filter
 * methods reset paging and load again from offset 0. Push and SetRead messages refresh every row
 * loaded so far through ScheduleMailInboxCallback, which replaces the list only when something
 * differs. Both callbacks share currentPage, stop, the busy flags and the ContactId dictionary,
 * and both lock ChatListView.locker. Taps on the list page open either the chat screen or the
 * person screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Interfaces.Services;
using TorteZa.Models;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views._ListViews;
using TorteZa.Views.ChatPages;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;

namespace TorteZa.ViewModels.ChatPages
{
    /// <summary>
    /// View model for the member's conversation list; one shared instance per signed-in member is
    /// handed out by getScreen, so subscriptions and paging state persist across visits.
    /// </summary>
    public class ChatsTelerikScreenViewModel : BaseViewModel
    {
        /// <summary>
        /// Maps each ContactId to its index in the list the callbacks build, so a correspondent
        /// that shows up on two pages or twice in one response is listed once.
        /// </summary>
        private Dictionary<int, int> _dictionaryOfChats = new Dictionary<int, int>();
        private readonly int pageSize = 20;
        /// <summary>
        /// The shared instance that getScreen hands out and replaces when the signed-in member
        /// changes.
        /// </summary>
        private static ChatsTelerikScreenViewModel cvm;
        /// <summary>
        /// The member whose conversations this instance holds.
        /// </summary>
        private readonly int userId = UserDAL.CurrentUserId;

        public DateTime LastScrolledDate;

        #region Mode property

        /// <summary>
        /// Inbox filter passed to MailDAL.InboxAsync. The code sets "all", "unread" or "online",
        /// and refreshes reuse it so they stay within the active filter.
        /// </summary>
        public string Mode { get; private set; } = "all";

        #endregion

        private ICommand _actionsCommand;

        private ICommand _allChatsCommand;

        private bool _isLoading;

        private ICommand _menuCommand;

        private ICommand _newChatsCommand;

        private ICommand _onlineChatsCommand;

        /// <summary>
        /// Number of page requests made since the last reset, so the next offset is currentPage *
        /// pageSize; for example, 2 means rows 0 to 39 are requested and the next page starts at
        /// 40.
        /// </summary>
        private int currentPage;

        #region fields

        private List<Chat> _chats = new List<Chat>();

        /// <summary>
        /// Set while a page request is pending so RunSearchResultMore does not send overlapping
        /// requests.
        /// </summary>
        private bool IsDataLoading;

        /// <summary>
        /// Set while any inbox request is pending; LoadChats refuses to start a refresh while it is
        /// true.
        /// </summary>
        private bool IsForbiddenLoadOnTimer;

        /// <summary>
        /// Set when a page comes back empty; RunSearchResultMore stops requesting until a filter
        /// method clears it.
        /// </summary>
        private bool stop;

        #endregion


        private ChatsTelerikScreenViewModel()
        {
            // A new-message push triggers a quiet refresh. LoadChats ignores it while another load
            // is pending or the page is hidden; showing the page refreshes then.
            MessagingCenter.Subscribe<CrossPushNotificationListener>(this, "ChatsMessageRecieved",
                sender => { LoadChats(); });

            // MessagingCenter delivers to every subscriber, so the BindingContext check lets only
            // the instance bound to the tapping page react. This tap fetches the contact and opens
            // their person screen.
            MessagingCenter.Subscribe<ChatsTelerikScreenPage2, Chat>(this, "PersonWasTapped", (sender, chat) =>
            {
                if (sender.BindingContext == this)
                {
                    UserDAL.GetUserByIdAsync(GetUserByIdCallback, chat.ContactId);
                }
            });

            // Marking a conversation read refreshes every row loaded so far, from offset 0, so the
            // unread counts update. It sets the flag directly instead of going through LoadChats,
            // so it runs even while the page is hidden.
            MessagingCenter.Subscribe<ChatTelerikScreenViewModel, int>(this, "SetRead",
                (sender, correspondentId) =>
                {
                    IsForbiddenLoadOnTimer = true;
                    MailDAL.InboxAsync(ScheduleMailInboxCallback, Mode, 0, (currentPage + 1) * pageSize);
                });


            // Same BindingContext filter as above; a tap on the row body opens that conversation.
            MessagingCenter.Subscribe<ChatsTelerikScreenPage2, Chat>(this, "ChatWasTapped", (sender, chat) =>
            {
                if (sender.BindingContext == this)
                {
                    Navigation.NavigateTo(ChatTelerikScreenViewModel.getScreen(chat));
                }

            });

            // Every CanRun property returns true, so each command can always execute.
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _actionsCommand = new Command(RunActions);
            _allChatsCommand = new Command(RunAllChats, () => CanRunAllChats);
            _onlineChatsCommand = new Command(RunOnlineChats, () => CanRunOnlineChats);
            _newChatsCommand = new Command(RunNewChats, () => CanRunNewChats);


            if (UserDAL.CurrentUserId > 0)
            {
                if (!IsForbiddenLoadOnTimer)
                {
                    Mode = "all";
                    IsForbiddenLoadOnTimer = true;
                    // First page: offset 0 * 20 = 0, and currentPage becomes 1, so
                    // MailInboxCallback treats the result as a fresh list.
                    MailDAL.InboxAsync(MailInboxCallback, Mode, currentPage++ * pageSize, pageSize);
                }
            }
            else
            {
                Navigation.MyDebug("Not logged in: " + UserDAL.CurrentUserId);
            }
        }


        #region ActionsCommand property

        public ICommand ActionsCommand
        {
            get { return _actionsCommand; }
            set
            {
                if (_actionsCommand == value) return;
                _actionsCommand = value;
                OnPropertyChanged("ActionsCommand");
            }
        }

        #endregion

        #region AllChatsCommand property

        public ICommand AllChatsCommand
        {
            get { return _allChatsCommand; }
            set
            {
                if (_allChatsCommand == value) return;
                _allChatsCommand = value;
                OnPropertyChanged("AllChatsCommand");
            }
        }

        #endregion

        #region CanRunAllChats property

        public bool CanRunAllChats
        {
            get { return true; }
        }

        #endregion

        #region CanRunMenu property

        public bool CanRunMenu
        {
            get { return true; }
        }

        #endregion

        #region CanRunNewChats property

        public bool CanRunNewChats
        {
            get { return true; }
        }

        #endregion

        #region CanRunOnlineChats property

        public bool CanRunOnlineChats
        {
            get { return true; }
        }

        #endregion

        #region Chats property

        public List<Chat> Chats
        {
            get { return _chats; }
            set
            {
                // The setter ignores the same list reference, so callers assign a new List to
                // force a change notification.
                if (_chats == value) return;
                _chats = value;
                OnPropertyChanged("Chats");
            }
        }

        #endregion

        #region IsLoading property

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                // No equality check here, so every assignment raises a notification.
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        #endregion

        #region MenuCommand property

        public ICommand MenuCommand
        {
            get { return _menuCommand; }
            set
            {
                if (_menuCommand == value) return;
                _menuCommand = value;
                OnPropertyChanged("MenuCommand");
            }
        }

        #endregion

        #region NewChatsCommand property

        public ICommand NewChatsCommand
        {
            get { return _newChatsCommand; }
            set
            {
                if (_newChatsCommand == value) return;
                _newChatsCommand = value;
                OnPropertyChanged("NewChatsCommand");
            }
        }

        #endregion

        #region OnlineChatsCommand property

        public ICommand OnlineChatsCommand
        {
            get { return _onlineChatsCommand; }
            set
            {
                if (_onlineChatsCommand == value) return;
                _onlineChatsCommand = value;
                OnPropertyChanged("OnlineChatsCommand");
            }
        }

        #endregion

        private bool _pageIsShown;

        /// <summary>
        /// Showing the page reloads the list, which ignored the pushes that came while it was
        /// hidden.
        /// </summary>
        public bool PageIsShown
        {
            get { return _pageIsShown; }
            set
            {
                _pageIsShown = value;
                if (value)
                    LoadChats();
            }
        }

        /// <summary>
        /// Returns the shared instance without creating one, so it is null before getScreen has
        /// run.
        /// </summary>
        public static ChatsTelerikScreenViewModel getCurrentScreen()
        {
            return cvm;
        }

        public static ChatsTelerikScreenViewModel getScreen()
        {
            // Another signed-in member gets an instance of their own.
            if (cvm == null || cvm.userId != UserDAL.CurrentUserId)
            {
                cvm = new ChatsTelerikScreenViewModel();
            }
            // Each call clears the shared screen parameter before returning the member's instance.
            GetScreenParameter = null;
            return cvm;
        }


        /// <summary>
        /// Called when the list asks for more rows; it requests the next page at offset currentPage
        /// * pageSize.
        /// </summary>
        public override void RunSearchResultMore()
        {
            if (stop)
            {
                // After the last page, reassigning a copy of the list still raises a Chats
                // notification without any request.
                var newChats = new List<Chat>();
                newChats.AddRange(Chats);
                Chats = newChats;
                return;
            }
            try
            {
                if ((UserDAL.CurrentUserId > 0)  && !IsDataLoading)
                {
                    IsDataLoading = true;
                    IsLoading = true;
                    // For example, currentPage 1 requests rows 20 to 39 and leaves currentPage at
                    // 2.
                    MailDAL.InboxAsync(MailInboxCallback, Mode, currentPage++ * pageSize, pageSize);
                }
            }
            catch (Exception ex)
            {
                Logger.ShowError("RunSearchResultMore", ex.Message);
            }
        }

        public void GetPersonByIdCallback(string callbackResult)
        {
            var person = new UserV1(JObject.Parse(callbackResult));

            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person));
        }

        /// <summary>
        /// Builds a UserV1 from the returned JSON and opens that person's screen;
        /// GetPersonByIdCallback does the same.
        /// </summary>
        public void GetUserByIdCallback(string callbackResult)
        {
            var person = new UserV1(JObject.Parse(callbackResult));
        
            pushDetailScreen(person);
        }

        /// <summary>
        /// Handles both first pages and appended pages. It clears all three busy flags on success
        /// and on failure, so a bad response cannot block later loads.
        /// </summary>
        public void MailInboxCallback(string callbackResult)
        {
            try
            {
                // Shares a lock with ChatListView and ScheduleMailInboxCallback, so a list rebuild
                // never runs while one of them holds it.
                lock (ChatListView.locker)
                {
                    var jRes = JArray.Parse(callbackResult);
                    if (jRes.Count > 0)
                    {
                        var tempChats = new List<Chat>();
                        // Keeps existing rows only for a second or later page. It skips a lone
                        // placeholder row, which has age -1, so that row is not carried into real
                        // results.
                        if ((currentPage > 1) && (_chats.Count > 0) && (_chats[0].ContactAge >= 0 || _chats.Count > 1))
                        {
                            tempChats.AddRange(Chats);
                        }
                        else
                        {
                            // A fresh list starts with an empty dictionary, so ContactIds from the
                            // previous filter do not suppress rows.
                            _dictionaryOfChats.Clear();
                        }
                        foreach (var token in jRes)
                        {
                            
                            var mailInfo = token["MailInfo"];
                            var last = mailInfo["LastMessage"];
                            // A LastMessage that is missing, null or empty yields an empty preview
                            // text and date instead of reading Msg.
                            var lastMsg = last == null || !last.HasValues ? "" : (string)last["Msg"];

                            var lastDate = last == null || !last.HasValues ? "" : (string)last["CreationDateString"];

                            var m = new Chat(
                                (string)mailInfo["Key"]["CorrespondentID"],
                                (string)mailInfo["Key"]["CorrespondentAvatar"],
                                lastMsg,
                                (string)mailInfo["Key"]["CorrespondentName"],
                                (int)mailInfo["Key"]["CorrespondentAge"],
                                ((string)mailInfo["Key"]["CorrespondentOnlineStatus"]).Equals(" class=\"on\""),
                                lastDate,
                                (int)mailInfo["UCount"],
                                (DateTime)mailInfo["Key"]["LastVisitCorrespondent"],
                                (bool)mailInfo["Key"]["IsCorrespondentMan"]
                                );
                            // A duplicate ContactId is dropped, and the first occurrence keeps its
                            // place.
                            if (!_dictionaryOfChats.ContainsKey(m.ContactId))
                            {
                                tempChats.Add(m);
                                _dictionaryOfChats.Add(m.ContactId, tempChats.Count-1);
                            }
                        }

                        Chats = tempChats;
                    }
                    else
                    {
                        // An empty page ends paging; the existing rows stay if this was a later
                        // page.
                        stop = true;
                        var newChats = new List<Chat>();
                        if (currentPage > 1)
                        {
                            newChats.AddRange(Chats);
                        }
                        else
                        {
                            _dictionaryOfChats.Clear();
                        }
                        if (newChats.Count == 0)
                        {
                            // When nothing is listed, one placeholder row is shown with id
                            // int.MaxValue and age -1, which the check above recognises.
                            newChats.Add(new Chat(string.Concat(int.MaxValue), null, "Нет сообщений", " ", -1, false, "", 0, DateTime.MinValue, false));
                        }
                        Chats = newChats;
                    }
                    IsDataLoading = false;
                    IsLoading = false;
                    IsForbiddenLoadOnTimer = false;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and the flags are reset, but Chats keeps its previous value.
                Logger.ShowError("MailInboxCallback", ex.Message);
                IsDataLoading = false;
                IsLoading = false;
                IsForbiddenLoadOnTimer = false;
            }
        }


        public void pushDetailScreen(UserV1 person)
        {
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person));
        }

        /// <summary>
        /// Fetches the user asynchronously and opens their person screen from
        /// GetPersonByIdCallback.
        /// </summary>
        public void pushPersonScreen(int personId)
        {
            UserDAL.GetUserByIdAsync(GetPersonByIdCallback, personId);
        }

        /// <summary>
        /// Shows a three-option filter sheet. Each label maps, in order, to the all, online and
        /// unread filters, and a dismissed sheet returns null and changes nothing.
        /// </summary>
        public void RunActions()
        {
            Navigation.MyDisplayActionSheet((res) => {
                if (res != null)
                {
                    if (res.Equals("Все"))
                    {
                        RunAllChats();
                    }
                    else if (res.Equals("Онлайн"))
                    {
                        RunOnlineChats();
                    }
                    else if (res.Equals("Новые"))
                    {
                        RunNewChats();
                    }
                    
                }
                }, "Выберите фильтр", null, null, "Все", "Онлайн", "Новые");
        }


        /// <summary>
        /// Switches to the "all" filter and restarts paging from offset 0, leaving currentPage at
        /// 1, so the callback replaces the list instead of appending.
        /// </summary>
        public void RunAllChats()
        {
            Mode = "all";
            // Blocks push-triggered refreshes until this page arrives, so a refresh with the old
            // row count cannot overwrite it.
            IsForbiddenLoadOnTimer = true;

            currentPage = 0;
            // Clearing stop lets RunSearchResultMore page again under the new filter.
            stop = false;

            IsDataLoading = true;
            IsLoading = true;
            MailDAL.InboxAsync(MailInboxCallback, Mode, currentPage++ * pageSize, pageSize);
        }

        /// <summary>
        /// Opens the menu and announces it with an empty StringBuilder as the message argument.
        /// </summary>
        public void RunMenu()
        {
            Navigation.ShowMenu();

            MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
        }

        /// <summary>
        /// Same reset as RunAllChats with the "unread" filter.
        /// </summary>
        public void RunNewChats()
        {
            Mode = "unread";
            IsForbiddenLoadOnTimer = true;

            currentPage = 0;
            stop = false;

            IsDataLoading = true;
            IsLoading = true;
            MailDAL.InboxAsync(MailInboxCallback, Mode, currentPage++ * pageSize, pageSize);
        }

        /// <summary>
        /// Same reset as RunAllChats with the "online" filter.
        /// </summary>
        public void RunOnlineChats()
        {
            Mode = "online";
            IsForbiddenLoadOnTimer = true;

            currentPage = 0;
            stop = false;

            IsDataLoading = true;
            IsLoading = true;
            MailDAL.InboxAsync(MailInboxCallback, Mode, currentPage++ * pageSize, pageSize);
        }

        /// <summary>
        /// Rebuilds the whole loaded list from a refresh response and assigns it only when
        /// something visible differs. An empty response leaves Chats and the dictionary as they
        /// are.
        /// </summary>
        public void ScheduleMailInboxCallback(string callbackResult)
        {
            try
            {
                lock (ChatListView.locker)
                {
                    var jRes = JArray.Parse(callbackResult);
                    if (jRes.Count > 0)
                    {
                        var tempChats = new List<Chat>();
                        // The refresh starts at offset 0, so the dictionary is rebuilt to match
                        // the new list.
                        _dictionaryOfChats.Clear();
                        var numNew = 0;
                        foreach (var token in jRes)
                        {
                            
                            var mailInfo = token["MailInfo"];
                            var last = mailInfo["LastMessage"];
                            var lastMsg = last == null || !last.HasValues ? "" : (string)last["Msg"];

                            var lastDate = last == null || !last.HasValues ? "" : (string)last["CreationDateString"];

                            var m = new Chat(
                                (string)mailInfo["Key"]["CorrespondentID"],
                                (string)mailInfo["Key"]["CorrespondentAvatar"],
                                lastMsg,
                                (string)mailInfo["Key"]["CorrespondentName"],
                                (int)mailInfo["Key"]["CorrespondentAge"],
                                ((string)mailInfo["Key"]["CorrespondentOnlineStatus"]).Equals(" class=\"on\""),
                                lastDate,
                                (int)mailInfo["UCount"],
                                (DateTime)mailInfo["Key"]["LastVisitCorrespondent"],
                                (bool)mailInfo["Key"]["IsCorrespondentMan"]
                                );
                            if (!_dictionaryOfChats.ContainsKey(m.ContactId))
                            {
                                tempChats.Add(m);
                                _dictionaryOfChats.Add(m.ContactId, tempChats.Count - 1);
                                numNew++;
                            }
                        }
                        // numNew counts distinct ContactIds added, so a non-empty response always
                        // passes this check.
                        if ((numNew > 0) && (tempChats.Count > 0))
                        {
                            // Compares the new and current lists by count, first ContactId, and
                            // then per position by Status, online flag and unread count. A count
                            // mismatch short-circuits first, so the per-index reads only run on
                            // lists of equal length.
                            if ((tempChats.Count != Chats.Count) || (!tempChats[0].ContactId.Equals(Chats[0].ContactId)) || 
                                (tempChats.Any((x => !x.Status.Equals(Chats[tempChats.IndexOf(x)].Status)))) ||
                                (tempChats.Any((x => !(x.ContactOnline == Chats[tempChats.IndexOf(x)].ContactOnline)))) ||
                                (tempChats.Any((x => !(x.UCount == Chats[tempChats.IndexOf(x)].UCount)))))
                            {
                                // The list is swapped on the main thread, and currentPage is set
                                // to 1 there.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Chats = tempChats;
                                    currentPage = 1;
                                });
                                // A sound plays for any detected change, but only while the page
                                // is visible.
                                if (PageIsShown)
                                {
                                    DependencyService.Get<ISystemSoundPlayer>().PlaySound();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ShowError("ScheduleMailInboxCallback", ex.Message);
            }
            finally
            {
                // All three flags are cleared on every outcome, including an empty or unchanged
                // response.
                IsForbiddenLoadOnTimer = false;
                IsDataLoading = false;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Refreshes every loaded row unless another request is pending or the page is hidden.
        /// </summary>
        private void LoadChats()
        {
            try
            {
                if (!IsForbiddenLoadOnTimer && PageIsShown)
                {
                    IsForbiddenLoadOnTimer = true;
                    // Requests one page more than has been paged so far; for example, currentPage
                    // 2 asks for 60 rows from offset 0.
                    MailDAL.InboxAsync(ScheduleMailInboxCallback, Mode, 0, (currentPage + 1) * pageSize);
                }
            }
            catch (Exception)
            {
                // If starting the request throws, the flags are cleared so later refreshes are not
                // blocked.
                IsDataLoading = false;
                IsLoading = false;
                IsForbiddenLoadOnTimer = false;
            }
        }
    }
}
