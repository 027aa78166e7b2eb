/*
 * Keeps the comment list for one photo in step with a server. It loads a first page of the ten
 * newest comments, polls for the five newest every ten seconds, loads older pages of a hundred on
 * request, and takes in comments the current user sends or deletes. Each server reply arrives as
 * JSON text in a callback, which copies the shown list, merges comments into it by a client id
 * built from photo id, date and text, and assigns the copy back through Messages to re-index the
 * id-to-position map and raise the change. IsForbiddenLoadOnTimer marks a request as in flight so
 * the poll skips its tick, and each comment-fetching callback clears it. LoadedInOld is the offset
 * sent when older comments are requested; it grows with comments added at the newest end and
 * shrinks with deletions.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Plugin.Toasts;
using Xamarin.Forms;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Helpers;
using TorteZa.Models;
using System.Text;
using TorteZa.Models.PageModels;
using TorteZa.Models.ElraTor;
using TorteZa.DAL;
using TorteZa.Views.CommonPages;

namespace TorteZa.ViewModels.CommonPages
{
    /// <summary>
    /// View model for the comments screen; instances come only from getScreen, because the
    /// constructor is private.
    /// </summary>
    public class PhotoCommentsTelerikScreenViewModel : BaseViewModel
    {
        /// <summary>
        /// The current instance, set by getScreen; the poll timer of any other instance stops at
        /// its next tick.
        /// </summary>
        private static PhotoCommentsTelerikScreenViewModel cvm;

        /// <summary>
        /// Read by the poll timer: while it is false, a ten-second tick sends no request.
        /// </summary>
        public bool PageIsShown;
        /// <summary>
        /// Id of the user the screen is opened for; RunAvatar opens this user when given 0, and
        /// when the current user has this id, every comment counts as theirs.
        /// </summary>
        private int _correspondentId;
        public UserV1 UserPhotoOwner;
        public string CurName { get; private set; }
        public Uri ImgFilePath { get; private set; }
        private Photo _photo;
        private string _messagesHeader;
        private BaseViewModel _parentScreenViewModel;

        /// <summary>
        /// Ids of comments the user asked to delete; the next first-page reply drops them from the
        /// list.
        /// </summary>
        private HashSet<string> _deletedCommentsIds = new HashSet<string>();
        /// <summary>
        /// Maps each comment's client id to its index in _messages, so merges find an existing
        /// comment without scanning the list.
        /// </summary>
        private Dictionary<string, int> _dictionaryOfMessages = new Dictionary<string, int>();
        private List<Comment> _messages = new List<Comment>();

        /// <summary>
        /// Cleared once a reply shows that no older comments are left; after that, RunMoreMessages
        /// sends nothing.
        /// </summary>
        private bool ThereAreMoreInOld = true;
        /// <summary>
        /// Offset from the newest comment sent by RunMoreMessages. Example: after ten first-page
        /// comments and three from the poll it is 13, so the next older page starts at the
        /// fourteenth newest.
        /// </summary>
        private int LoadedInOld = 0;

        /// <summary>
        /// Copies the model, builds the commands, subscribes to two messages, asks for the first
        /// page and starts the poll; the first request is sent before the timer starts.
        /// </summary>
        private PhotoCommentsTelerikScreenViewModel(PhotoCommentsModel model)
        {
           
        CurName = model.correspondentPres;
            UserPhotoOwner = model.userPhotoOwner;
            _correspondentId = model.correspondentId;
            ImgFilePath = model.correspondentAva;
            _photo = model.photo;

            // Each command's CanExecute reads a property; only Send's result can change, and it is
            // refreshed when InputMessage is set.
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _sendCommentCommand = new Command(RunSendComment, () => CanRunSendComment);
            _avatarCommand = new Command(() => RunAvatar(0), () => CanRunAvatar);

            // Pages of every instance send this message; only the instance that is the sender's
            // BindingContext loads older comments.
            MessagingCenter.Subscribe<PhotoCommentsTelerikScreenPage2>(this,
                "MoreMessagesWasTapped", (sender) =>
                {
                    if (sender.BindingContext == this)
                    {
                        RunMoreMessages();
                    }
                });

            // The menu view model reports a comment the server accepted as a JObject carrying
            // PhotoId, Date, Text, Name, AuthorId and Id.
            MessagingCenter.Subscribe<MenuViewModel2, JObject>(this,
              "CommentWasSent", (sender, t) =>
              {
                  // A comment on another photo, sent from an earlier screen, is not this list's.
                  if ((string)t["PhotoId"] != _photo.Id)
                  {
                      return;
                  }
                  lock (lockObject)
                  {
                      // The lock is held only while the merge is queued; the merge itself runs
                      // later on the main thread, not under the lock.
                      Device.BeginInvokeOnMainThread(() =>
                      {
                          List<Comment> tempMessages = _messages.ToList();
                          // The client id joins photo id, date and text, so the same comment from
                          // any reply maps to the same key.
                          string id = (string)t["PhotoId"] + (string)t["Date"] + (string)t["Text"];
                          // amiAuthor is true when the current user wrote the comment or is the
                          // screen's correspondent.
                          bool amiAuthor = ((int)t["AuthorId"] == UserDAL.CurrentUserId || _correspondentId == UserDAL.CurrentUserId);
                          Comment c = new Comment(id, (string)t["Name"], (int)t["AuthorId"], amiAuthor, (string)t["Date"], (string)t["Text"], (string)t["Id"]);
                          // If the map holds the comment's tempid, that slot is re-keyed to the
                          // new client id, so the check below finds it and replaces the entry
                          // instead of appending a duplicate.
                          if (_dictionaryOfMessages.ContainsKey(c.tempid))
                          {
                              int k = _dictionaryOfMessages[c.tempid];
                              _dictionaryOfMessages.Remove(c.tempid);
                              _dictionaryOfMessages[id] = k;
                          }

                          if (!_dictionaryOfMessages.ContainsKey(c.id))
                          {
                              tempMessages.Add(c);
                              _dictionaryOfMessages.Add(c.id, tempMessages.Count - 1);
                          }
                          else
                          {
                              // An existing comment is replaced when its date differs or when it is
                              // the local copy still without the server's id; a change in text
                              // alone makes a new id and is appended.
                              if (tempMessages[_dictionaryOfMessages[c.id]].MesDateTime != c.MesDateTime || tempMessages[_dictionaryOfMessages[c.id]].CommentId != c.CommentId)
                              {
                                  tempMessages[_dictionaryOfMessages[c.id]] = c;
                              }
                          }
                          // The copy is assigned back so the map is re-indexed and the change is
                          // raised.
                          Messages = tempMessages;
                          // The sent comment is the newest on the server, so the next older page
                          // starts one further.
                          LoadedInOld++;
                          // The photo's count becomes the number of comments now listed, and
                          // CommentsUpdated broadcasts the photo.
                          _photo.CommentCount = String.Format("{0}", Messages.Count);
                          MessagingCenter.Send<Photo>(_photo, "CommentsUpdated");
                      }
                      );
                  }
              });


            // The check outside the lock avoids locking when a request is already out; it is
            // repeated inside because another thread may set the flag in between.
            if (UserDAL.CurrentUserId > 0 && !IsForbiddenLoadOnTimer)
            {
                lock (lockObject)
                {
                    if (!IsForbiddenLoadOnTimer)
                    {
                        IsForbiddenLoadOnTimer = true;
                        // First page: offset 0, ten comments, answered in
                        // CommentsInitialGetCallback.
                        CommentDAL.GetCommentsAsync(CommentsInitialGetCallback, _photo.Id, 0, 10);
                    }
                }
            }

            if (UserDAL.CurrentUserId > 0)
            {
                // The timer ticks until getScreen replaces this screen; while the page is hidden,
                // PageIsShown suppresses the request.
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    if (!IsForbiddenLoadOnTimer && PageIsShown)
                    {
                        lock (lockObject)
                        {
                            if (!IsForbiddenLoadOnTimer && PageIsShown)
                            {
                                IsForbiddenLoadOnTimer = true;
                                // Poll: offset 0, five comments, answered in
                                // ScheduledCommentsGetCallback.
                                CommentDAL.GetCommentsAsync(ScheduledCommentsGetCallback, _photo.Id, 0, 5);
                            }
                        }
                    }
                    return cvm == this;
                });
            }
            else
            {
                // With no logged-in user, neither the first page nor the poll is requested; only a
                // debug line is written.
                Navigation.MyDebug(String.Format("Not logged in: {0}", UserDAL.CurrentUserId));
            }
        }

        /// <summary>
        /// Set while a comment request is out or a send is under way; the poll skips its ticks
        /// while it is set.
        /// </summary>
        private bool IsForbiddenLoadOnTimer = false;

        /// <summary>
        /// Returns the instance from the last getScreen call, or null before the first call.
        /// </summary>
        public static PhotoCommentsTelerikScreenViewModel getCurrentScreen()
        {
            return cvm;
        }

        public static PhotoCommentsTelerikScreenViewModel getScreen(PhotoCommentsModel model)
        {
            // Each call replaces the shared instance returned by getCurrentScreen; the earlier
            // instance's page is gone for good, so it leaves MessagingCenter and its timer ends.
            if (cvm != null)
            {
                MessagingCenter.Unsubscribe<PhotoCommentsTelerikScreenPage2>(cvm, "MoreMessagesWasTapped");
                MessagingCenter.Unsubscribe<MenuViewModel2, JObject>(cvm, "CommentWasSent");
            }
            cvm = new PhotoCommentsTelerikScreenViewModel(model);
            // The model is kept in the shared GetScreenParameter, which pushDetailScreen passes on
            // when it opens a user's screen.
            GetScreenParameter = model;
            return cvm;
        }

        /// <summary>
        /// Merges the poll's reply: new client ids are appended, known ones are replaced only when
        /// their date changed, and the list is assigned on the main thread only if something
        /// changed.
        /// </summary>
        public void ScheduledCommentsGetCallback(string callbackResult)
        {
            lock (lockObject)
            {
                // Cleared first, so a reply that is no list ("timeout") doesn't stop the poll.
                IsForbiddenLoadOnTimer = false;
                JArray a = JArray.Parse(callbackResult);
                int nCountOfAdded=0;
                int nCountOfUpdated = 0;
                List<Comment> tempMessages;
                // An empty array leaves the list untouched.
                if (a.Count > 0)
                {
                    tempMessages = _messages.ToList();
                    foreach (JToken token in a)
                    {
                        bool amiAuthor = ((int)token["AuthorId"] == UserDAL.CurrentUserId || _correspondentId == UserDAL.CurrentUserId);
                        Comment c = new Comment((string)token["PhotoId"] + (string)token["Date"] + (string)token["Text"],
                             (string)token["Name"], (int)token["AuthorId"], amiAuthor, (string)token["Date"], (string)token["Text"], (string)token["Id"]);
                        if (!_dictionaryOfMessages.ContainsKey(c.id))
                        {
                            tempMessages.Add(c);
                            _dictionaryOfMessages.Add(c.id, tempMessages.Count - 1);
                            nCountOfAdded++;
                        }
                        else
                        {
                            // No tempid re-keying happens in this merge, so only a date change
                            // replaces an entry.
                            if (tempMessages[_dictionaryOfMessages[c.id]].MesDateTime != c.MesDateTime)
                            {
                                tempMessages[_dictionaryOfMessages[c.id]] = c;
                                nCountOfUpdated++;
                            }
                        }
                    }
                    if (nCountOfAdded > 0 || nCountOfUpdated > 0)
                    {
                        // The queued closure takes the counts and the copy with it; the list is
                        // assigned on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (nCountOfAdded > 0)
                            {
                                Messages = tempMessages;
                                // MessageWasAdded carries the newest listed comment, which is the
                                // last one appended.
                                MessagingCenter.Send<PhotoCommentsTelerikScreenViewModel, Comment>(this,
                                    "MessageWasAdded", _messages[_messages.Count-1]);
                                // Example: three new comments raise LoadedInOld from 10 to 13,
                                // keeping the offset of older pages aligned.
                                LoadedInOld += nCountOfAdded;
                            }
                            else
                            {
                                if (nCountOfUpdated > 0)
                                {
                                    Messages = tempMessages;
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Handles the first-page reply and also the refetches after a send or a delete. A
        /// "timeout" reply shows a warning toast and clears the in-flight flag; any other reply is
        /// parsed and merged on the main thread.
        /// </summary>
        public void CommentsInitialGetCallback(string callbackResult)
        {
            try
            {
                lock (lockObject)
                {
                    if (callbackResult == "timeout")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions()
                            {
                                Title = "Предупреждение",
                                Description = "Связь отсутствует",
                                IsClickable = false
                            });
                        });
                        IsForbiddenLoadOnTimer = false;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                
                                bool wasEmpty = false;
                                // An empty list means this is the first page, so the header
                                // prompting for earlier comments is set.
                                if (_messages.Count == 0)
                                {
                                    MessagesHeader = "Показать предыдущие комментарии";
                                    wasEmpty = true;
                                }
                                
                                // A reply that is not a JSON array throws here and lands in the
                                // inner catch.
                                JArray a = JArray.Parse(callbackResult);
                                int addedCount = 0, updatedCount = 0;
                                if (a.Count > 0)
                                {
                                    List<Comment> tempMessages = _messages.ToList();
                                    // Comments the user deleted are dropped from the list and the
                                    // id-to-index map is rebuilt after each removal, since removal
                                    // shifts every later index; the next older page starts one earlier.
                                    foreach (Comment c in tempMessages.Where(x => _deletedCommentsIds.Contains(x.CommentId)).ToList())
                                    {
                                        tempMessages.Remove(c);
                                        LoadedInOld--;
                                        _dictionaryOfMessages.Clear();
                                        for (int i = 0; i < tempMessages.Count; i++)
                                        {
                                            if (!_dictionaryOfMessages.ContainsKey(tempMessages[i].id))
                                            {
                                                _dictionaryOfMessages.Add(tempMessages[i].id, i);
                                            }
                                            else
                                            {
                                                _dictionaryOfMessages[tempMessages[i].id] = i;
                                            }
                                        }

                                    }

                                    foreach (JToken token in a)
                                    {
                                        bool amiAuthor = ((int)token["AuthorId"] == UserDAL.CurrentUserId || _correspondentId == UserDAL.CurrentUserId);
                                        string clientCommentId = (string)token["PhotoId"] + (string)token["Date"] + (string)token["Text"];
                                        Comment c = new Comment(clientCommentId,
                                            (string)token["Name"], (int)token["AuthorId"], amiAuthor, (string)token["Date"], (string)token["Text"], (string)token["Id"]);
                                        // Same tempid re-keying as for CommentWasSent, so a
                                        // comment already listed under its tempid is replaced, not
                                        // added a second time.
                                        if (_dictionaryOfMessages.ContainsKey(c.tempid))
                                        {
                                            int k = _dictionaryOfMessages[c.tempid];
                                            _dictionaryOfMessages.Remove(c.tempid);
                                            _dictionaryOfMessages[clientCommentId] = k;
                                        }
                                        if (!_dictionaryOfMessages.ContainsKey(c.id))
                                        {
                                            tempMessages.Add(c);
                                            _dictionaryOfMessages.Add(c.id, tempMessages.Count - 1);
                                            addedCount++;
                                        }
                                        else
                                        {
                                            // Known comments are replaced only when their date
                                            // differs.
                                            if (tempMessages[_dictionaryOfMessages[c.id]].MesDateTime != c.MesDateTime)
                                            {
                                                tempMessages[_dictionaryOfMessages[c.id]] = c;
                                                updatedCount++;
                                            }
                                        }
                                    }
                               
                                    Messages = tempMessages;
                                    // The comments added here are shown, so the next older page
                                    // starts after them.
                                    LoadedInOld += addedCount;
                                    _photo.CommentCount = String.Format("{0}", Messages.Count);
                                    MessagingCenter.Send<Photo>(_photo, "CommentsUpdated");
                                }
                                // Fewer than ten new comments on an empty list is taken to mean
                                // there are no older ones. Example: 7 arrive, so ThereAreMoreInOld
                                // turns false and the header is emptied.
                                if (wasEmpty && addedCount < 10 && ThereAreMoreInOld)
                                {
                                    ThereAreMoreInOld = false;
                                    MessagesHeader = ""; 
                                }
                                // Cleared here, or in the catch below after a reply that is no
                                // list, so the poll goes on.
                                IsForbiddenLoadOnTimer = false;
                            }
                            catch (Exception e)
                            {
                                IsForbiddenLoadOnTimer = false;
                            }
                        });
                    }
                }
            }

            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds a user from the JSON reply of GetUserByIdAsync and opens that user's screen.
        /// </summary>
        public void GetUserByIdCallback(string callbackResult)
        {
            JObject obj = JObject.Parse(callbackResult);
            UserV1 user = new UserV1(obj);
            pushDetailScreen(user);
        }

        /// <summary>
        /// Opens the person screen for the user, passing this view model's type and the saved
        /// screen parameter to the navigation.
        /// </summary>
        public void pushDetailScreen(UserV1 person)
        {
            object screenParameter = PhotoCommentsTelerikScreenViewModel.GetScreenParameter;
            Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), this.GetType(), screenParameter);
        }

        /// <summary>
        /// Sends the delete and records the id. The set is replaced, so it holds only the latest
        /// deleted id; the refetch after the server answers drops that comment from the list.
        /// </summary>
        public void DeleteComment(Comment c)
        {
            CommentDAL.DeleteCommentAsync(DeleteCommentCallback, c.CommentId);
            var hashSet = new HashSet<string> ();
            hashSet.Add(c.CommentId);
            DeletedCommentsIds = hashSet;
        }


        /// <summary>
        /// On success, refetches the first page through CommentsInitialGetCallback, whose removal
        /// step reads DeletedCommentsIds; that step runs only when the reply holds at least one
        /// comment. A "timeout" reply shows a warning toast instead.
        /// </summary>
        public void DeleteCommentCallback(string callbackResult)
        {
            if (callbackResult.Equals("timeout"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions()
                    {
                        Title = "Предупреждение",
                        Description = "Отправка не удалась",
                        IsClickable = false
                    });
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CommentDAL.GetCommentsAsync(CommentsInitialGetCallback, _photo.Id, 0, 10);
                });
            }
        }



        /// <summary>
        /// Merges a page of up to a hundred older comments in front of the list. New ones are
        /// inserted at 0, 1, 2 and so on, keeping the reply's order at the top; known ones are
        /// found at their mapped index shifted by the number inserted so far.
        /// </summary>
        public void OlderCommentsGetCallback(string callbackResult)
        {
            lock (lockObject)
            {
                Device.BeginInvokeOnMainThread(() =>
                 {
                     JArray a;
                     try
                     {
                         a = JArray.Parse(callbackResult);
                     }
                     catch (Exception)
                     {
                         // A reply that is no page ("timeout") changes nothing; the poll goes on.
                         IsForbiddenLoadOnTimer = false;
                         return;
                     }

                     // Counts the comments inserted at the front so far.
                     int i = 0;
                     if (a.Count > 0)
                     {
                         List<Comment> tempMessages = _messages.ToList();
                         foreach (JToken t in a)
                         {
                             bool amiAuthor = ((int)t["AuthorId"] == UserDAL.CurrentUserId || _correspondentId == UserDAL.CurrentUserId);
                             Comment c = new Comment((string)t["PhotoId"] + (string)t["Date"] + (string)t["Text"],
                                 (string)t["Name"], (int)t["AuthorId"], amiAuthor, (string)t["Date"], (string)t["Text"], (string)t["Id"]);
                             if (!_dictionaryOfMessages.ContainsKey(c.id))
                             {
                                 tempMessages.Insert(i, c);
                                 i++;
                             }
                             else
                             {
                                 // The i comments inserted in front moved the shown ones down.
                                 if (tempMessages[_dictionaryOfMessages[c.id] + i].MesDateTime != c.MesDateTime)
                                 {
                                     tempMessages[_dictionaryOfMessages[c.id] + i] = c;

                                 }
                             }
                         }
                         if (i > 0)
                         {
                             // LoadedInOld grows only while more older pages are expected.
                             if (ThereAreMoreInOld)
                             {
                                 this.LoadedInOld += i;
                             }
                             OnPropertyChanged("Messages");

                             MessagingCenter.Send<PhotoCommentsTelerikScreenViewModel, Comment>(this,
                                 "MessageWasAdded", tempMessages[i - 1]);


                         }
                         // Assigning through Messages re-indexes the map for the new order.
                         Messages = tempMessages;
                     }
                     // A page shorter than the hundred asked for is taken as the last one.
                     // Example: offset 13 returns 40, so LoadedInOld becomes 53 and the header is
                     // cleared.
                     if (a.Count < 100 && ThereAreMoreInOld)
                     {
                         ThereAreMoreInOld = false;
                         MessagesHeader = "";
                     }
                     IsForbiddenLoadOnTimer = false;
                 }
                );
            }
        }

        /// <summary>
        /// Handles a send reply: "timeout" shows a warning toast, and anything else refetches the
        /// first page on the main thread.
        /// </summary>
        public void SendCommentCallback(string callbackResult)
        {
            if (callbackResult.Equals("timeout"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions()
                    {
                        Title = "Предупреждение",
                        Description = "Отправка не удалась",
                        IsClickable = false
                    });
                }
                );
            }
            else
            {
                Device.BeginInvokeOnMainThread(
                     () =>
                     {
                         CommentDAL.GetCommentsAsync(CommentsInitialGetCallback, _photo.Id, 0, 10);
                     }
                    );
            }
        }

        private ICommand _avatarCommand;

        public ICommand AvatarCommand
        {
            get { return _avatarCommand; }
            set
            {
                if (_avatarCommand == value)
                    return;

                _avatarCommand = value;
                OnPropertyChanged("AvatarCommand");
            }
        }

        public bool CanRunAvatar { get { return true; } }

        /// <summary>
        /// An id of 0 stands for the correspondent, and AvatarCommand always passes 0; the reply
        /// goes to GetUserByIdCallback.
        /// </summary>
        public void RunAvatar(int i)
        {
            if (i == 0)
            {
                i = _correspondentId;
            }
            UserDAL.GetUserByIdAsync(GetUserByIdCallback, i, false);
        }


        private ICommand _menuCommand;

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

        public bool CanRunMenu { get { return true; } }

        /// <summary>
        /// Shows the menu and sends MenuWasRun with an empty StringBuilder to subscribers.
        /// </summary>
        public void RunMenu()
        {
             Navigation.ShowMenu();
            MessagingCenter.Send<PhotoCommentsTelerikScreenViewModel, StringBuilder>(this, "MenuWasRun", new StringBuilder());
        }

        private string _inputMessage = "";

        /// <summary>
        /// Setting the text re-evaluates SendCommentCommand, so sending is enabled only while
        /// CanRunSendComment sees a non-empty text.
        /// </summary>
        public string InputMessage
        {
            get { return _inputMessage; }
            set
            {
                if (_inputMessage == value)
                    return;

                _inputMessage = value;
                OnPropertyChanged("InputMessage");
                ((Command)SendCommentCommand).ChangeCanExecute();
            }
        }


        private ICommand _sendCommentCommand;

        public ICommand SendCommentCommand
        {
            get { return _sendCommentCommand; }
            set
            {
                if (_sendCommentCommand == value)
                    return;

                _sendCommentCommand = value;
                OnPropertyChanged("SendCommentCommand");
            }
        }

        /// <summary>
        /// True only while the input holds at least one character.
        /// </summary>
        public bool CanRunSendComment { get { return InputMessage.Length > 0; } }


        /// <summary>
        /// Adds the typed comment to the list at once, clears the input and hands the text, with a
        /// local timestamp, to CommentSender. The flag is set before taking the lock, so a poll
        /// tick arriving meanwhile skips its request.
        /// </summary>
        public void RunSendComment()
        {
            try
            {
                IsForbiddenLoadOnTimer = true;
                lock (lockObject)
                {
                    string tempMessageText = InputMessage;
                    InputMessage = "";

                    // The timestamp uses the format dd.MM.yyyy HH:mm:ss in local time; the same
                    // string is shown in the list and passed to CommentSender.
                    string currentTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

                    List<Comment> tempMessages = _messages.ToList();
                    // The optimistic comment has empty id and CommentId until the server copy
                    // replaces it when CommentWasSent reports it.
                    Comment c = new Comment("",
                        (string)UserDAL.CurrentUser["Name"], UserDAL.CurrentUserId, true, currentTime, tempMessageText, "");
                    // Appended only when its id is not yet a key in the map.
                    if (!_dictionaryOfMessages.ContainsKey(c.id))
                    {
                        tempMessages.Add(c);
                        _dictionaryOfMessages.Add(c.id, tempMessages.Count - 1);
                    }
                    Messages = tempMessages;

                    CommentSender.Send(_photo.Id, tempMessageText, currentTime);
                    IsForbiddenLoadOnTimer = false; 
                }
            }
            catch (Exception ex)
            {

            }
        }

        public string Title { get { return "Комментарии"; } }

        private ICommand _moreMessagesCommand;

        public ICommand MoreMessagesCommand
        {
            get { return _moreMessagesCommand; }
            set
            {
                if (_moreMessagesCommand == value)
                    return;

                _moreMessagesCommand = value;
                OnPropertyChanged("MoreMessagesCommand");
            }
        }

        public bool CanRunMoreMessages { get { return true; } }

        /// <summary>
        /// Asks for up to a hundred comments after the LoadedInOld newest and sets the in-flight
        /// flag so the poll waits; OlderCommentsGetCallback clears it.
        /// </summary>
        public void RunMoreMessages()
        {
            if (ThereAreMoreInOld)
            {
                IsForbiddenLoadOnTimer = true;
                CommentDAL.GetCommentsAsync(OlderCommentsGetCallback, _photo.Id, LoadedInOld, 100);
            }
        }



        private ICommand _smiley1Command;

        public ICommand Smiley1Command
        {
            get { return _smiley1Command; }
            set
            {
                if (_smiley1Command == value)
                    return;

                _smiley1Command = value;
                OnPropertyChanged("Smiley1Command");
            }
        }

        public bool CanRunSmiley1 { get { return true; } }

        /// <summary>
        /// The setter stores the list, then writes each comment's index into the map, adding or
        /// overwriting keys but removing none, and raises Messages changed. Callers assign a fresh
        /// copy instead of editing _messages in place.
        /// </summary>
        public List<Comment> Messages
        {
            get { return _messages; }
            set
            {
                    _messages = value;
                    for (int i = 0; i < _messages.Count; i++)
                    {
                        if (!_dictionaryOfMessages.ContainsKey(_messages[i].id))
                        {
                            _dictionaryOfMessages.Add(_messages[i].id, i);
                        }
                        else
                        {
                            _dictionaryOfMessages[_messages[i].id] = i;
                        }
                    }
                    OnPropertyChanged("Messages");
            }
        }

        /// <summary>
        /// The correspondent id as text.
        /// </summary>
        public string CurId { get { return String.Format("{0}", _correspondentId); } }


        /// <summary>
        /// Static, so every instance shares one lock.
        /// </summary>
        public static object lockObject = new object();


        /// <summary>
        /// Header prompting for earlier comments; it is set when the first page fills an empty list
        /// and emptied once no older comments remain.
        /// </summary>
        public String MessagesHeader
        {
            get { return _messagesHeader; }
            set
            {
                _messagesHeader = value;
                OnPropertyChanged("MessagesHeader");
            }
        }

        public Uri PhotoUri { get { return _photo.Url; } }

        /// <summary>
        /// The setter replaces the whole set and raises the change; DeleteComment uses it with a
        /// one-item set.
        /// </summary>
        public HashSet<string> DeletedCommentsIds {
            get
            {
                return _deletedCommentsIds;
            }
            set
            {
                _deletedCommentsIds = value;
                OnPropertyChanged("DeletedCommentsIds"); 
            }
        }

        /// <summary>
        /// Points this instance at another photo and correspondent. It keeps the typed text only
        /// when the correspondent is unchanged, resets paging, replaces the list and map, and
        /// fetches the first page when a user is logged in.
        /// </summary>
        private void reparent(int correspondentId, string correspondentPres, Uri correspondentAva, Photo photo)
        {
            IsForbiddenLoadOnTimer = true;
            CurName = correspondentPres;
            if (_correspondentId != correspondentId)
            {
                _correspondentId = correspondentId;
                InputMessage = "";
            }
            ImgFilePath = correspondentAva;
            _photo = photo;

            // Drops any BackToParentScreen subscription this instance holds.
            MessagingCenter.Unsubscribe<PhotoCommentsTelerikScreenViewModel>(this,
                "BackToParentScreen");

            LoadedInOld = 0;
            ThereAreMoreInOld = true;

            _dictionaryOfMessages = new Dictionary<string, int>();
            _messages = new List<Comment>();

            if (UserDAL.CurrentUserId > 0)
            {
                IsForbiddenLoadOnTimer = true;
                CommentDAL.GetCommentsAsync(CommentsInitialGetCallback, _photo.Id, 0, 10);
            }
        }
    }
}
