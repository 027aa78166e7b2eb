using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Com.Telerik.Widget.List;
using Newtonsoft.Json.Linq;
using PushNotification.Plugin;
using PushNotification.Plugin.Abstractions;
using TorteZa.DAL;
using TorteZa.Droid;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.ChatPages;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using TorteZa.Views.ChatPages;
using TorteZa.Views.CommonPages;
using TorteZa.Views.UserPages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// J5, J6, J7, J32 and the unread badges, as Алия (1001); Ильдар (1002) writes to her from his
	/// own phone, straight to the server.
	/// </summary>
	[Collection("App")]
	public class JobsMessagesTests
	{
		[Fact]
		public void ConversationsListShowsTheServersRowsFiltersPagesAndOpensTheProfile()
		{
			var vm = OpenChats();
			var page = (ChatsTelerikScreenPage2)TestApp.Shown;
			var all = Inbox("all");
			TestApp.WaitFor(() => Contacts(vm).Contains(1002) && Contacts(vm).IsSubsetOf(all));

			var unread = Inbox("unread");
			TestApp.Run(() => page.CbtnNewChats.BtnImpl.SendClicked());
			TestApp.WaitFor(() => vm.Mode == "unread" && Contacts(vm).SetEquals(unread) && vm.Chats.All(c => c.UCount > 0));

			// The list header offers the same filters in a sheet.
			var online = Inbox("online");
			TestApp.Run(() => Render("ChatListViewRenderer", page.ListChats).Control.HeaderView.PerformClick());
			var sheet = TestApp.Next<ActionSheetArguments>();
			Assert.Equal("Выберите фильтр", sheet.Title);
			sheet.SetResult("Онлайн");
			TestApp.WaitFor(() => vm.Mode == "online" && Contacts(vm).SetEquals(online));

			TestApp.Run(() => page.CbtnAllChats.BtnImpl.SendClicked());
			TestApp.WaitFor(() => vm.Mode == "all" && Contacts(vm).SetEquals(all));
			// Scrolling to the end asks for the next page (as the list's load-on-demand does); the
			// server has no more rows and the list stays as it is.
			TestApp.Run(() => vm.RunSearchResultMore());
			TestApp.WaitFor(() => !vm.IsLoading);
			Assert.Equal(all.Count, TestApp.Run(() => vm.Chats.Count));

			TestApp.Run(() => page.ListChats.NotifyPersonClicked(vm.Chats.First(c => c.ContactId == 1002)));
			var person = TestApp.WaitForPage<PersonScreenPage2>();
			TestApp.WaitFor(() => person.LblTitleName.Text?.StartsWith("Ильдар") == true);
		}

		[Fact]
		public void ChatShowsTheHistorySendsAMessageAndMarksTheConversationRead()
		{
			TestApp.SignIn("aliya@example.com", "aliya123");
			var incoming = SendAsIldar("Во сколько?");
			Assert.True(UnreadFrom(1002) > 0);

			var (vm, page, chat) = OpenChatWithIldar();
			TestApp.WaitFor(() => chat.Messages.Any(m => m.MesText == incoming && !m.IsMyMessage));
			Assert.Equal(0, UnreadFrom(1002));
			// The newest page of the conversation, oldest first.
			var history = Messages(1002);
			Assert.Equal(history.Skip(history.Count - Math.Min(history.Count, Constant.CountOfMessagesShownInitially)),
				TestApp.Run(() => chat.Messages.Select(m => m.MesText).ToList()));
			// The list is told (SetRead) and reloads its unread counts.
			TestApp.WaitFor(() => vm.Chats.Any(c => c.ContactId == 1002 && c.UCount == 0));

			var answers = new[] { "В семь", "У кинотеатра", "До встречи" }.Select(a => a + " " + Guid.NewGuid().ToString("N").Substring(0, 6)).ToArray();
			TestApp.Run(() =>
			{
				Send(page, answers[0]);
				Send(page, answers[1]);
			});
			Assert.Equal("", TestApp.Run(() => page.FrameInputMessage.Text));
			Assert.True(TestApp.Run(() => chat.Messages.Last().MesText == answers[1] && chat.Messages.Last().IsMyMessage));
			// The shown copies take the stored messages' ids once the server has them.
			TestApp.WaitFor(() => answers.Take(2).All(a => chat.Messages.Any(m => m.MesText == a && !m.id.StartsWith("temp"))));
			// The third a moment later, as the user types it.
			System.Threading.Thread.Sleep(1500);
			TestApp.Run(() => Send(page, answers[2]));
			TestApp.WaitFor(() => chat.Messages.Any(m => m.MesText == answers[2] && !m.id.StartsWith("temp")));
			Assert.Equal(answers, Messages(1002).TakeLast(3));
		}

		[Fact]
		public void AMessageTheServerRefusesLetsTheNextOnesGo()
		{
			TestApp.SignIn("aliya@example.com", "aliya123");
			var (_, page, _) = OpenChatWithIldar();
			// Алия's stored sign-in runs out as she sends; signed in again, she sends the next one.
			var refused = new System.Threading.ManualResetEventSlim();
			TorteZa.Server.Program.Hold = request =>
			{
				if (request.Path.Value.EndsWith("SendMessage"))
					refused.Set();
				return Task.CompletedTask;
			};
			try
			{
				UserDAL.ClearLoginTicket();
				TestApp.Run(() => Send(page, "Не дошло"));
				Assert.True(refused.Wait(15000));
			}
			finally
			{
				TorteZa.Server.Program.Hold = null;
			}
			TestApp.Call(cb => UserDAL.LoginAsync(cb, "aliya@example.com", "aliya123"));
			var next = "После отказа " + Guid.NewGuid().ToString("N").Substring(0, 6);
			TestApp.Run(() => Send(page, next));
			TestApp.WaitForServer(() => Messages(1002).Contains(next));
		}

		[Fact]
		public void ChatShowsOlderMessagesFromTheListHeader()
		{
			TestApp.SignIn("aliya@example.com", "aliya123");
			while (Messages(1002).Count <= Constant.CountOfMessagesShownInitially)
				SendAsIldar("Ещё одно");
			var history = Messages(1002);

			var (_, page, chat) = OpenChatWithIldar();
			var list = TestApp.Run(() => Render("MessageListViewRenderer", page.ListMessages).Control);
			TestApp.WaitFor(() => chat.Messages.Count == Constant.CountOfMessagesShownInitially && list.HeaderView != null);

			TestApp.Run(() => list.HeaderView.PerformClick());
			TestApp.WaitFor(() => chat.Messages.Select(m => m.MesText).SequenceEqual(history));
		}

		[Fact]
		public void NotificationsListPagesAndOpensTheSendersProfileAndThePhotosComments()
		{
			TestApp.SignIn("aliya@example.com", "aliya123");
			var expected = Notifications();
			var vm = OpenNotifications();
			var page = (NotificationsScreenPage2)TestApp.Shown;
			// The first page, newest first.
			var shown = TestApp.Run(() => vm.Notifications.Select(n => n.ID).ToList());
			Assert.Equal(expected.Take(shown.Count), shown);
			Assert.False(TestApp.Run(() => page.LblErrorNotification.IsVisible));
			Assert.Equal(expected, ScrollToTheEnd(vm));

			TestApp.Run(() => page.ListNotifications.NotifyPersonClicked(vm.Notifications.First(n => n.FromId == 1002).FromId));
			var person = TestApp.WaitForPage<PersonScreenPage2>();
			TestApp.WaitFor(() => person.LblTitleName.Text?.StartsWith("Ильдар") == true);

			// The photo of a comment notification, tapped in the Android list, opens its comments.
			vm = OpenNotifications();
			page = (NotificationsScreenPage2)TestApp.Shown;
			var comment = TestApp.Run(() => vm.Notifications.FindIndex(n => !string.IsNullOrEmpty(n.Image2)));
			var photoId = TestApp.Run(() => vm.Notifications[comment].RemoveKey1);
			TestApp.Run(() =>
			{
				Render("NotificationListViewRenderer", page.ListNotifications).Control.BindItem(comment).ItemView.FindViewById(Resource.Id.Image2).PerformClick();
			});
			var comments = TestApp.WaitForPage<PhotoCommentsTelerikScreenPage2>();
			var commentsVm = TestApp.Run(() => (PhotoCommentsTelerikScreenViewModel)comments.BindingContext);
			TestApp.WaitFor(() => commentsVm.PhotoUri.ToString().Contains(photoId) && commentsVm.Messages.Any());
		}

		[Fact]
		public void NotificationsOfAMemberWithoutAnyShowTheEmptyListMessage()
		{
			var email = "new" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
			using (var http = new HttpClient())
				Assert.Equal("1", (string)JObject.Parse(Post(http, "/restuser/Registration", ("email", email), ("password", "new12345"), ("name", "Камила"),
					("gender", "2"), ("year", "1996"), ("month", "5"), ("day", "17"), ("cityId", "37774")))["status"]);
			TestApp.SignIn(email, "new12345");
			TestApp.OpenFromMenu("Уведомления");
			var page = TestApp.WaitForPage<NotificationsScreenPage2>();
			TestApp.WaitFor(() => page.LblErrorNotification.IsVisible);
			Assert.Equal("У Вас нет новых уведомлений. Пока вы можете загрузить фото и загляните сюда позднее.",
				TestApp.Run(() => page.LblErrorNotification.Text));
			Assert.Empty(TestApp.Run(() => ((NotificationsListViewModel)page.BindingContext).Notifications));
		}

		[Fact]
		public void APushRefreshesTheShownConversationsOrNotifications()
		{
			var vm = OpenChats();
			TestApp.WaitFor(() => Contacts(vm).Contains(1002));
			var text = SendAsIldar("Ты где?");
			Push("Chats");
			TestApp.WaitFor(() => vm.Chats.Any(c => c.ContactId == 1002 && c.LastMsgText == text));

			// More than a page (20) of notifications, listed down to the end.
			while (Notifications().Count <= 20)
				SendAsIldar("Ещё одно");
			var notifications = OpenNotifications();
			ScrollToTheEnd(notifications);
			// A push that brings nothing new doesn't stop the list from taking later ones.
			Push("Notifications");
			SendAsIldar("Ответь, пожалуйста");
			var newest = Notifications().First();
			// Pushes come until one finds the list free to reload.
			TestApp.WaitFor(() =>
			{
				Push("Notifications");
				return notifications.Notifications.First().ID == newest;
			});
			// The refresh lists the first page again; scrolling loads the later ones anew.
			var all = Notifications();
			TestApp.WaitFor(() =>
			{
				notifications.RunSearchResultMore();
				return notifications.Notifications.Select(n => n.ID).SequenceEqual(all);
			});
		}

		[Fact]
		public void WhatCameWhileAnotherScreenWasShownIsListedOnReturn()
		{
			var vm = OpenChats();
			TestApp.WaitFor(() => Contacts(vm).Contains(1002));
			OpenNotifications();
			// The push finds the conversations hidden.
			var text = SendAsIldar("Ты где?");
			Push("Chats");
			var newest = Notifications().First();

			TestApp.OpenFromMenu("Сообщения");
			TestApp.WaitFor(() => vm.Chats.Any(c => c.ContactId == 1002 && c.LastMsgText == text));
			TestApp.OpenFromMenu("Уведомления");
			var notifications = TestApp.Run(() => (NotificationsListViewModel)TestApp.WaitForPage<NotificationsScreenPage2>().BindingContext);
			TestApp.WaitFor(() => notifications.Notifications.First().ID == newest);

			text = SendAsIldar("Перезвони");
			OpenFromPush("Chats");
			TestApp.WaitForPage<ChatsTelerikScreenPage2>();
			TestApp.WaitFor(() => vm.Chats.Any(c => c.ContactId == 1002 && c.LastMsgText == text));
		}

		[Fact]
		public void OpeningTheAppFromAPushShowsTheScreenThePushNames()
		{
			TestApp.SignIn("aliya@example.com", "aliya123");
			OpenFromPush("Notifications");
			TestApp.WaitForPage<NotificationsScreenPage2>();
			Assert.False(PushNotificationGcmListener.IsWasCreatedNotification);
			OpenFromPush("Questionnaire");
			TestApp.WaitForPage<MyScreenPage2>();
			OpenFromPush("Chats");
			TestApp.WaitForPage<ChatsTelerikScreenPage2>();
		}

		[Fact]
		public void ANewMessageFromAnotherMemberShowsInTheMenuBadge()
		{
			TestApp.SignIn("aliya@example.com", "aliya123");
			SendAsIldar("Ты тут?");
			var unread = int.Parse(TestApp.Call(UserDAL.GetNewCount).Trim('"').Split('_')[0]);
			var menu = MenuViewModel2.getMenu();
			// The counters are asked for at most every 3 seconds.
			TestApp.WaitFor(() =>
			{
				menu.UpdateCounters();
				return menu.MessagesCount == unread;
			});
			Assert.True(TestApp.Run(() => menu.IsMessagesCountVisible));
			TestApp.Run(() =>
			{
				var row = TestApp.Find<TLMenuItem>(TestApp.Root.Master, item => TestApp.Find<Label>(item, label => label.Text == "Сообщения") != null);
				Assert.NotNull(TestApp.Find<Label>(row, label => label.IsVisible && label.Text == unread.ToString()));
			});
		}

		/// <summary>
		/// Among the new conversations Ильдар's is the newest; once Алия reads it, the others are
		/// listed once each.
		/// </summary>
		[Fact]
		public void ReadingTheNewestUnreadConversationLeavesEachOtherListedOnce()
		{
			var vm = OpenChats();
			var page = (ChatsTelerikScreenPage2)TestApp.Shown;
			SendAsIldar("Ты тут?");
			var list = TestApp.Run(() => Render("ChatListViewRenderer", page.ListChats).Control);
			TestApp.Run(() => page.CbtnNewChats.BtnImpl.SendClicked());
			TestApp.WaitFor(() => vm.Mode == "unread" && vm.Chats.Count > 1 && vm.Chats[0].ContactId == 1002 && Rows(list).SequenceEqual(vm.Chats.Select(c => c.ContactId)));

			TestApp.Run(() => list.PerformItemClick(0));
			TestApp.WaitForPage<ChatTelerikScreenPage2>();
			TestApp.WaitFor(() => !vm.Chats.Any(c => c.ContactId == 1002) && Rows(list).SequenceEqual(vm.Chats.Select(c => c.ContactId)));

			TestApp.Run(() => page.CbtnAllChats.BtnImpl.SendClicked());
			TestApp.WaitFor(() => vm.Mode == "all" && Contacts(vm).Contains(1002));
		}

		/// <summary>
		/// A row shown for one notification and then for another, as rows are reused while the
		/// list scrolls, and the list when an earlier notification leaves it.
		/// </summary>
		[Fact]
		public void NotificationRowsShowTheirOwnTextsAndSizesAndFollowTheList()
		{
			TestApp.SignIn("aliya@example.com", "aliya123");
			var gift = new Notification { ID = "n1", OwnerId = 1001, FromId = 1002, Description = "Ильдар подарил вам подарок", BottomDescription = "С праздником!", CreatedDate = DateTime.Now };
			// What the list shows when there is nothing.
			var none = new Notification() { Description = "Нет уведомлений" };
			var list = new NotificationsListView { Items = new[] { gift, none } };
			var (control, row) = TestApp.Run(() =>
			{
				var rendered = Render("NotificationListViewRenderer", list).Control;
				return (rendered, rendered.BindItem(0));
			});
			var description = row.ItemView.FindViewById<Android.Widget.TextView>(Resource.Id.DescText1);
			var second = row.ItemView.FindViewById<Android.Widget.TextView>(Resource.Id.DescText2);
			var time = row.ItemView.FindViewById<Android.Widget.TextView>(Resource.Id.NotificationTimeText);
			// The layout's 14 and 12 sp, each scaled once by the same factor.
			Assert.Equal(14.0 / 12.0, description.TextSize / time.TextSize, 3);
			Assert.Equal("С праздником!", TestApp.Run(() => second.Text));
			TestApp.Run(() => control.GetAdapter().BindViewHolder(row, 1));
			Assert.Equal(("Нет уведомлений", ""), TestApp.Run(() => (description.Text, second.Text)));

			var shown = new[] { "n1", "n2", "n3" }.Select(id => new Notification { ID = id, OwnerId = 1001, FromId = 1002, Description = id, CreatedDate = DateTime.Now }).ToList();
			list = new NotificationsListView { BindingContext = TestApp.Run(() => NotificationsListViewModel.getScreen()), Items = shown };
			var tapped = new List<string>();
			list.ItemSelected += (sender, e) => tapped.Add(((Notification)e.SelectedItem).ID);
			TestApp.Run(() =>
			{
				control = Render("NotificationListViewRenderer", list).Control;
				list.Items = shown.Skip(1).ToList();
				for (var position = 0; position < control.GetAdapter().ItemCount; position++)
					control.PerformItemClick(position);
			});
			Assert.Equal(new[] { "n2", "n3" }, tapped);
		}

		static ChatsTelerikScreenViewModel OpenChats()
		{
			TestApp.SignIn("aliya@example.com", "aliya123");
			TestApp.OpenFromMenu("Сообщения");
			var page = TestApp.WaitForPage<ChatsTelerikScreenPage2>();
			return TestApp.Run(() => (ChatsTelerikScreenViewModel)page.BindingContext);
		}

		/// <summary>
		/// Opens the conversation with Ильдар by a tap on its row in "Сообщения".
		/// </summary>
		static (ChatsTelerikScreenViewModel, ChatTelerikScreenPage2, ChatTelerikScreenViewModel) OpenChatWithIldar()
		{
			var vm = OpenChats();
			TestApp.WaitFor(() => Contacts(vm).Contains(1002));
			TestApp.Run(() => TestApp.Find<ChatListView>(TestApp.Shown).NotifyItemSelected(vm.Chats.First(c => c.ContactId == 1002)));
			var page = TestApp.WaitForPage<ChatTelerikScreenPage2>();
			return (vm, page, TestApp.Run(() => (ChatTelerikScreenViewModel)page.BindingContext));
		}

		/// <summary>
		/// Opens the notifications from the menu and waits until the list has (re)loaded.
		/// </summary>
		static NotificationsListViewModel OpenNotifications()
		{
			var before = TestApp.Run(() => NotificationsListViewModel.getCurrentScreen()?.Notifications);
			TestApp.OpenFromMenu("Уведомления");
			var page = TestApp.WaitForPage<NotificationsScreenPage2>();
			var vm = TestApp.Run(() => (NotificationsListViewModel)page.BindingContext);
			TestApp.WaitFor(() => vm.Notifications != before && vm.Notifications.Any());
			return vm;
		}

		/// <summary>
		/// Scrolls the notifications to the end, a page at a time, until a page adds nothing;
		/// returns the ids listed.
		/// </summary>
		static List<string> ScrollToTheEnd(NotificationsListViewModel vm)
		{
			var shown = TestApp.Run(() => vm.Notifications.Select(n => n.ID).ToList());
			while (true)
			{
				TestApp.Run(() => vm.RunSearchResultMore());
				TestApp.WaitFor(() => !vm.IsLoading);
				var more = TestApp.Run(() => vm.Notifications.Select(n => n.ID).ToList());
				if (more.Count == shown.Count)
					return more;
				shown = more;
			}
		}

		/// <summary>
		/// The Android renderer of the given name, made for the element as when the page is shown.
		/// </summary>
		static ViewRenderer<T, RadListView> Render<T>(string renderer, T element) where T : View
		{
			var made = (ViewRenderer<T, RadListView>)Activator.CreateInstance(typeof(MainActivity).Assembly.GetType("TorteZa.Droid.CustomRenderer." + renderer), true);
			made.SetElement(element);
			return made;
		}

		/// <summary>
		/// Types the text into the chat and taps the send button.
		/// </summary>
		static void Send(ChatTelerikScreenPage2 page, string text)
		{
			page.FrameInputMessage.Text = text;
			page.CbtnSendMessage.BtnImpl.SendClicked();
		}

		static HashSet<int> Contacts(ChatsTelerikScreenViewModel vm) => vm.Chats.Select(c => c.ContactId).ToHashSet();

		/// <summary>
		/// The contacts of the conversations list's rows, top to bottom.
		/// </summary>
		static List<int> Rows(RadListView list) => Enumerable.Range(0, list.GetAdapter().ItemCount).Select(p => (int)list.GetAdapter().GetItemId(p)).ToList();

		/// <summary>
		/// A push as the plugin hands it to the app's listener.
		/// </summary>
		static void Push(string screen) =>
			CrossPushNotification.Listener.OnMessage(new JObject { ["screen"] = screen }, DeviceType.Android);

		/// <summary>
		/// The user taps a push: it reaches the listener, and Android creates the activity again.
		/// </summary>
		static void OpenFromPush(string screen)
		{
			Push(screen);
			PushNotificationGcmListener.IsWasCreatedNotification = true;
			TestApp.Run(() => ((MainApplication)MainApplication.AppContext).OnActivityCreated(MainActivity.CurrentMainActivity, null));
		}

		/// <summary>
		/// The correspondents of the signed-in user's conversations in the server's inbox.
		/// </summary>
		static HashSet<int> Inbox(string mode) =>
			JArray.Parse(TestApp.Call(cb => MailDAL.InboxAsync(cb, mode, 0, 100))).Select(c => (int)c["MailInfo"]["Key"]["CorrespondentID"]).ToHashSet();

		static int UnreadFrom(int correspondentId) =>
			JArray.Parse(TestApp.Call(cb => MailDAL.InboxAsync(cb, "all", 0, 100))).Where(c => (int)c["MailInfo"]["Key"]["CorrespondentID"] == correspondentId).Select(c => (int)c["MailInfo"]["UCount"]).Single();

		static List<string> Messages(int correspondentId) =>
			JArray.Parse(TestApp.Call(cb => MailDAL.GetMessagesAsync(cb, correspondentId, 0, 1000))).Select(m => (string)m["Msg"]).ToList();

		/// <summary>
		/// The ids of the signed-in user's notifications on the server, newest first.
		/// </summary>
		static List<string> Notifications() =>
			JArray.Parse(TestApp.Call(cb => UserDAL.GetUserNotificationsAsync(cb, UserDAL.CurrentUserId, 1, 100))).Select(n => (string)n["ID"]).ToList();

		/// <summary>
		/// Ильдар writes to Алия from his phone; returns the text sent (made unique).
		/// </summary>
		static string SendAsIldar(string text)
		{
			text += " " + Guid.NewGuid().ToString("N").Substring(0, 6);
			using var http = new HttpClient();
			var login = JObject.Parse(Post(http, "/restuser/login", ("email", "ildar@example.com"), ("password", "ildar123")));
			http.DefaultRequestHeaders.Add("Cookie", "ticket=" + (string)login["ticket"]);
			Assert.Equal(text, (string)JObject.Parse(Post(http, "/restmail/SendMessage", ("fromId", "1002"), ("toId", "1001"), ("msg", text)))["Msg"]);
			return text;
		}

		static string Post(HttpClient http, string path, params (string, string)[] form) =>
			http.PostAsync(TestApp.Server + path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))))
				.Result.Content.ReadAsStringAsync().Result;
	}
}
