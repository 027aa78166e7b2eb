using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Interfaces;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views.ChatPages;
using Xamarin.Forms;

namespace TorteZa.ViewModels.ChatPages
{
    /// <summary>
    /// View model for one conversation; one shared instance is handed out by getScreen and
    /// re-pointed at another correspondent there. Every change of the message list runs on the
    /// main thread, so the callbacks post their work there.
    /// </summary>
    public class ChatTelerikScreenViewModel : BaseViewModel, IPageTitleNameAndCityViewModel
    {
        private static ChatTelerikScreenViewModel cvm;

        public bool PageIsShown;
        private Chat _chat;
        private int _correspondentId;
        private string _messagesHeader = "";
        private string _inputMessage = "";
        private ICommand _menuCommand;
        private ICommand _sendMessageCommand;

        /// <summary>
        /// Maps a message id (or the temp id of a message not stored yet) to its index in Messages.
        /// </summary>
        private Dictionary<string, int> _dictionaryOfMessages = new Dictionary<string, int>();
        private List<Message> _messages = new List<Message>();

        private bool ThereAreMoreInOld = true;
        /// <summary>
        /// Server offset of the next older page: the messages counted from the newest that are
        /// already shown.
        /// </summary>
        private int LoadedInOld;
        private bool IsForbiddenLoadOnTimer;

        private ChatTelerikScreenViewModel(Chat chat)
        {
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _sendMessageCommand = new Command(RunSendMessage, () => CanRunSendMessage);

            MessagingCenter.Subscribe<ChatTelerikScreenPage2>(this, "MoreMessagesWasTapped", sender =>
            {
                if (sender.BindingContext == this)
                {
                    RunMoreMessages();
                }
            });

            // MessageSender reports each stored message; the queue may still deliver one typed in
            // an earlier conversation, which is not shown here.
            MessagingCenter.Subscribe<MenuViewModel2, JObject>(this, "MessageWasSent", (sender, t) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if ((int) t["ToId"] != _correspondentId) return;
                    var tempMessages = _messages.ToList();
                    MergeMessage(tempMessages, ToMessage(t));
                    Messages = tempMessages;
                });
            });

            reparent(chat);

            if (UserDAL.CurrentUserId > 0)
            {
                // The poll asks for the 5 newest messages every 10 seconds while the page is shown,
                // so incoming messages appear and are marked read by the server.
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    if (!IsForbiddenLoadOnTimer && PageIsShown)
                    {
                        IsForbiddenLoadOnTimer = true;
                        MailDAL.GetMessagesAsync(ScheduledMailGetCallback, _correspondentId, 0, 5);
                    }
                    return true;
                });
            }
        }

        public bool CanRunMenu { get { return true; } }

        public bool CanRunSendMessage { get { return InputMessage.Length > 0; } }

        public string InputMessage
        {
            get { return _inputMessage; }
            set
            {
                if (_inputMessage == value)
                    return;

                _inputMessage = value;
                OnPropertyChanged("InputMessage");
                ((Command) SendMessageCommand).ChangeCanExecute();
            }
        }

        public bool IsOnline { get { return _chat.ContactOnline; } }

        public string LastCorrespondentVisit
        {
            get { return Util.GetWasOnSiteTextByDateTime(_chat.IsCorrMan, _chat.LastCorrVisitDate); }
        }

        public ICommand MenuCommand
        {
            get { return _menuCommand; }
            set
            {
                if (_menuCommand == value)
                    return;

                _menuCommand = value;
                OnPropertyChanged("MenuCommand");
            }
        }

        /// <summary>
        /// Oldest first. Setting the list also writes each id's current index into the dictionary.
        /// </summary>
        public List<Message> Messages
        {
            get { return _messages; }
            set
            {
                _messages = value;
                for (int i = 0; i < _messages.Count; i++)
                {
                    _dictionaryOfMessages[_messages[i].id] = i;
                }
                OnPropertyChanged("Messages");
            }
        }

        /// <summary>
        /// Header of the list offering older messages; empty once the oldest one is shown.
        /// </summary>
        public string MessagesHeader
        {
            get { return _messagesHeader; }
            set
            {
                _messagesHeader = value;
                OnPropertyChanged("MessagesHeader");
            }
        }

        public ICommand SendMessageCommand
        {
            get { return _sendMessageCommand; }
            set
            {
                if (_sendMessageCommand == value)
                    return;

                _sendMessageCommand = value;
                OnPropertyChanged("SendMessageCommand");
            }
        }

        /// <summary>
        /// Empty, so that the header shows LastCorrespondentVisit in the city line.
        /// </summary>
        public string TitleCity { get { return ""; } }

        /// <summary>
        /// A chat opened from a profile carries "Name, Age" as its name and age 0.
        /// </summary>
        public string TitleName
        {
            get { return _chat.ContactAge > 0 ? _chat.ContactNameWithAge : _chat.ContactName; }
        }

        /// <summary>
        /// Never raised: the page is created anew for every conversation and builds its header
        /// from the current values.
        /// </summary>
        public event EventHandler TitleChanged;

        public static ChatTelerikScreenViewModel getScreen(Chat chat)
        {
            if (cvm == null)
            {
                cvm = new ChatTelerikScreenViewModel(chat);
            }
            else
            {
                cvm.reparent(chat);
            }
            // Recorded so that screens opened from the chat can come back to this conversation.
            GetScreenParameter = chat;
            return cvm;
        }

        /// <summary>
        /// Handles the first page; the server has marked it read, so the conversation list is told
        /// to refresh its unread counts.
        /// </summary>
        public void MailInitialGetCallback(string callbackResult)
        {
            if (callbackResult == "timeout")
            {
                BaseDAL.NotifyNoConnection(false);
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var page = JArray.Parse(callbackResult);
                    var tempMessages = _messages.ToList();
                    foreach (var t in page.Where(InConversation))
                    {
                        if (MergeMessage(tempMessages, ToMessage(t))) LoadedInOld++;
                    }
                    Messages = tempMessages;
                    // A first page shorter than requested holds the whole conversation.
                    ThereAreMoreInOld = page.Count >= Constant.CountOfMessagesShownInitially;
                    MessagesHeader = ThereAreMoreInOld ? "Показать предыдущие сообщения" : "";
                    MessagingCenter.Send<ChatTelerikScreenViewModel, int>(this, "SetRead", _correspondentId);
                }
                catch (Exception)
                {
                }
                // Cleared also after a failed load, so the poll goes on.
                IsForbiddenLoadOnTimer = false;
            });
        }

        /// <summary>
        /// A reply asked for an earlier conversation may arrive after another one was opened.
        /// </summary>
        private bool InConversation(JToken t)
        {
            return (int)t["FromId"] == _correspondentId || (int)t["ToId"] == _correspondentId;
        }

        /// <summary>
        /// Handles a page of older messages; they arrive oldest first and go in front of the list.
        /// </summary>
        public void MailGetCallback(string callbackResult)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var page = JArray.Parse(callbackResult);
                    var tempMessages = _messages.ToList();
                    int i = 0;
                    foreach (var t in page.Where(InConversation))
                    {
                        var m = ToMessage(t);
                        if (!_dictionaryOfMessages.ContainsKey(m.id))
                        {
                            tempMessages.Insert(i++, m);
                        }
                    }
                    LoadedInOld += i;
                    if (page.Count < Constant.CountOfMessagesToLoadMore)
                    {
                        ThereAreMoreInOld = false;
                        MessagesHeader = "";
                    }
                    Messages = tempMessages;
                }
                catch (Exception)
                {
                }
                IsForbiddenLoadOnTimer = false;
            });
        }

        /// <summary>
        /// Handles the poll. New incoming messages were marked read by the server, so the
        /// conversation list is told as after the first load.
        /// </summary>
        public void ScheduledMailGetCallback(string callbackResult)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var tempMessages = _messages.ToList();
                    int added = 0;
                    foreach (var t in JArray.Parse(callbackResult).Where(InConversation))
                    {
                        if (MergeMessage(tempMessages, ToMessage(t))) added++;
                    }
                    if (added > 0)
                    {
                        LoadedInOld += added;
                        MessagingCenter.Send<ChatTelerikScreenViewModel, int>(this, "SetRead", _correspondentId);
                    }
                    Messages = tempMessages;
                }
                catch (Exception)
                {
                }
                // Cleared also after a "timeout" reply, so the next tick polls again.
                IsForbiddenLoadOnTimer = false;
            });
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
        }

        public void RunMoreMessages()
        {
            // Once the oldest page was reached, taps on the header send no request.
            if (ThereAreMoreInOld)
            {
                IsForbiddenLoadOnTimer = true;
                MailDAL.GetMessagesAsync(MailGetCallback, _correspondentId, LoadedInOld, Constant.CountOfMessagesToLoadMore);
            }
        }

        /// <summary>
        /// Shows the message at once and queues it in MessageSender. The same time string goes to
        /// both, so the stored copy reported by "MessageWasSent" gets this copy's temp id and
        /// replaces it.
        /// </summary>
        public void RunSendMessage()
        {
            string text = InputMessage;
            InputMessage = "";
            string currentTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

            var tempMessages = _messages.ToList();
            MergeMessage(tempMessages, new Message("", (string) UserDAL.CurrentUser["Name"], currentTime, text, true, false, DateTime.Now));
            Messages = tempMessages;

            MessageSender.Send(UserDAL.CurrentUserId, _correspondentId, text, currentTime);
        }

        /// <summary>
        /// Adds m to the list, or puts it in place of the copy with its id or temp id when that one
        /// is the unsent copy or has another date or read state. Returns true when m was added.
        /// </summary>
        private bool MergeMessage(List<Message> list, Message m)
        {
            int k;
            if (m.tempid != m.id && _dictionaryOfMessages.TryGetValue(m.tempid, out k))
            {
                _dictionaryOfMessages.Remove(m.tempid);
                _dictionaryOfMessages[m.id] = k;
                list[k] = m;
                return false;
            }
            if (!_dictionaryOfMessages.TryGetValue(m.id, out k))
            {
                list.Add(m);
                _dictionaryOfMessages[m.id] = list.Count - 1;
                return true;
            }
            if (list[k].MesDateTime != m.MesDateTime || list[k].IsRead != m.IsRead)
            {
                list[k] = m;
            }
            return false;
        }

        /// <summary>
        /// Resets the list and paging for another correspondent and loads the newest page. The
        /// typed text is kept when the same conversation is opened again.
        /// </summary>
        private void reparent(Chat chat)
        {
            IsForbiddenLoadOnTimer = true;
            if (_correspondentId != chat.ContactId)
            {
                InputMessage = "";
            }
            _chat = chat;
            _correspondentId = chat.ContactId;
            LoadedInOld = 0;
            ThereAreMoreInOld = true;
            MessagesHeader = "";
            _dictionaryOfMessages = new Dictionary<string, int>();
            Messages = new List<Message>();
            OnPropertyChanged("TitleName");
            OnPropertyChanged("IsOnline");
            OnPropertyChanged("LastCorrespondentVisit");

            if (UserDAL.CurrentUserId > 0)
            {
                MailDAL.GetMessagesAsync(MailInitialGetCallback, _correspondentId, 0, Constant.CountOfMessagesShownInitially);
            }
            else
            {
                Navigation.MyDebug(String.Format("Not logged in: {0}", UserDAL.CurrentUserId));
            }
        }

        /// <summary>
        /// Builds a message from a server object {Id, FromId, ToId, Msg, CreationDateString,
        /// CreationDate, IsRead}.
        /// </summary>
        private Message ToMessage(JToken t)
        {
            bool isMy = (int) t["FromId"] == UserDAL.CurrentUserId;
            return new Message((string) t["Id"], isMy ? (string) UserDAL.CurrentUser["Name"] : _chat.ContactName,
                (string) t["CreationDateString"], (string) t["Msg"], isMy, (bool) t["IsRead"], (DateTime) t["CreationDate"]);
        }
    }
}
