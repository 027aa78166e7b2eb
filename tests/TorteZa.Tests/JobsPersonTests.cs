/*
 * Drives the app through the dating screen, a person's profile and what can be done from there:
 * like, gift, chat, photos, favourites, the black list and a complaint, plus the support form and
 * the rate-the-app prompt. Most tests open a profile with OpenProfile, tap its buttons inside
 * TestApp.Run and wait with TestApp.WaitFor for the page to change. Server state is checked apart
 * from the UI by calling UserDAL and PhotoDAL through TestApp.Call and parsing their JSON replies.
 * Member reads view-model members by reflection, because some of those types cannot be cast to
 * from here. One test holds certain server replies through Server.Program.Hold to make them arrive
 * out of order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.ViewModels.UserListPages;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views.ChatPages;
using TorteZa.Views.CommonPages;
using TorteZa.Views.GiftPages;
using TorteZa.Views.UserListPages;
using TorteZa.Views.UserPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using TorteZa.Views._UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// J10-J15, J33: dating, a person's profile and what is done from it (favourites, black list,
	/// complaint), the support form and the rate-the-app prompt, as Андрей (1006) and Гульназ (1005);
	/// the people acted on are Мария 1003, Руслан 1008 and Артём 1010 (and the men Гульназ is offered).
	/// </summary>
	[Collection("App")]
	public class JobsPersonTests
	{
		/// <summary>
		/// The text the complaint form prefills, to which the reported user's id is appended; for
		/// example, Template + 1008 for the profile of user 1008.
		/// </summary>
		const string Template = "Я считаю, что пользователь нарушает правила портала(укажите, что именно), привожу ссылку на страницу: http://www.dating-portal.example/";

		[Fact]
		public void DatingLikesOrSkipsEachProfileUntilNoneAreLeft()
		{
			TestApp.SignIn("gulnaz@example.com", "gulnaz123");
			TestApp.OpenFromMenu("Знакомства");
			var page = TestApp.WaitForPage<RecomendationScreenPage2>();
			var vm = TestApp.Run(() => (RecomendationScreenViewModel)page.BindingContext);
			// Ready once the title shows the name of the selected recommendation, not text left
			// from before loading.
			TestApp.WaitFor(() => vm.Contents.Count > 0 && page.LblTitleName.Text?.StartsWith(vm.Contents[vm.SelectedIndex].Name) == true);
			// The photo list is sized to the whole page.
			TestApp.Run(() => Assert.Equal(((int)page.Width, (int)page.Height), (page.ListPhotos.DisplayWidth, page.ListPhotos.DisplayHeight)));
			while (true)
			{
				// Index, last flag and id are read in one call so that all three describe the same
				// item.
				var (index, last, id) = TestApp.Run(() => (vm.SelectedIndex, vm.SelectedIndex == vm.Contents.Count - 1, vm.Contents[vm.SelectedIndex].Id));
				// Only 1008 and 1010 are liked; every other profile is skipped with the cancel
				// button.
				TestApp.Run(() => (id == 1008 || id == 1010 ? page.btnLike : page.btnCancel).BtnImpl.SendClicked());
				// The last profile has no next one to wait for.
				if (last)
					break;
				// The next profile is in place once the index has moved by one and the title shows
				// its name.
				TestApp.WaitFor(() => vm.SelectedIndex == index + 1 && page.LblTitleName.Text?.StartsWith(vm.Contents[index + 1].Name) == true);
			}
			// Liked and skipped profiles both leave the server's recommendations, so the list ends
			// empty.
			TestApp.WaitForServer(() => Recommended().Length == 0);

			TestApp.OpenFromMenu("Знакомства");
			// Reopened, the same page object shows the empty-state title.
			TestApp.WaitFor(() => page.LblTitleName.Text == "Нет новых рекомендаций");
			// With none left, the buttons have no one to act on.
			TestApp.Run(() =>
			{
				foreach (var button in new[] { page.btnMessage, page.btnGift, page.btnLike, page.btnCancel })
					button.BtnImpl.SendClicked();
			});
			// None of the taps navigated away.
			Assert.Same(page, TestApp.Shown);
		}

		[Fact]
		public void ProfileShowsPhotosAndQuestionnaireLikesAndLeadsToGiftChatAndPhotos()
		{
			TestApp.SignIn("andrey@example.com", "andrey123");
			var page = OpenProfile(1003, "Мария");
			// The server's photo ids, in its order, to compare with what the page lists.
			var photos = JArray.Parse(TestApp.Call(cb => PhotoDAL.GetUserPhotosAsync(cb, 1003))).Select(p => (string)p["id"]);
			// The server record whose height and about-me text the questionnaire tab must show.
			var maria = User(1003);
			TestApp.WaitFor(() => page.ListPhotos.Items?.Select(p => p.Id).SequenceEqual(photos) == true);
			TestApp.Run(() => Assert.Equal(((int)page.Width, (int)page.Height), (page.ListPhotos.DisplayWidth, page.ListPhotos.DisplayHeight)));
			// Questionnaire labels are matched by exact text built from the record.
			TestApp.WaitFor(() => Find<Label>(page, "Рост: " + maria["QuestHeight"] + " см") != null && Find<Label>(page, (string)maria["QuestAboutme"]) != null);
			Assert.Equal("Москва", TestApp.Run(() => page.LblTitleCity.Text));

			TestApp.Run(() => page.btnLike.BtnImpl.SendClicked());
			// The like button's content swaps to the second image once the like is taken.
			TestApp.WaitFor(() => page.btnLike.Content == page.imgLike2);
			// A liked profile leaves the server's recommendations for this user.
			TestApp.WaitForServer(() => !Recommended().Contains(1003));

			TestApp.Run(() => page.btnGift.BtnImpl.SendClicked());
			var gift = TestApp.WaitForPage<GiftPickerScreenPage2>();
			// The gift picker keeps the recipient in its view model's "person" member, read
			// through reflection.
			Assert.Equal(1003, TestApp.Run(() => ((TorteZa.Models.UserV1)Member(gift, "person")).Id));

			// Reopened for each action, since the previous action navigated away from the profile.
			page = OpenProfile(1003, "Мария");
			TestApp.Run(() => page.btnMessage.BtnImpl.SendClicked());
			var chat = TestApp.WaitForPage<ChatTelerikScreenPage2>();
			TestApp.WaitFor(() => chat.LblTitleName.Text?.StartsWith("Мария") == true);

			page = OpenProfile(1003, "Мария");
			TestApp.WaitFor(() => page.ListPhotos.Items?.Select(p => p.Id).SequenceEqual(photos) == true);
			// Tapping the photo list opens the full photo viewer.
			TestApp.Run(() => page.ListPhotos.NotifyItemSelected2(page.ListPhotos, EventArgs.Empty));
			TestApp.WaitForPage<PhotosScreenPage>();
		}

		[Fact]
		public void RepliesForAnEarlierProfileLeaveTheProfileOpenedAfterIt()
		{
			TestApp.SignIn("andrey@example.com", "andrey123");
			// Елена's photos and record come only once Мария, opened after her, is shown.
			var late = new TaskCompletionSource<bool>();
			// Cleared so the app asks the server for user 1007 instead of using a cached record,
			// which the hold below can then delay.
			UserDAL.ClearUserCache(1007);
			// Every request with a query value of "1007" waits on late; other requests pass at
			// once.
			TorteZa.Server.Program.Hold = request => request.Query.Any(q => q.Value == "1007") ? late.Task : Task.CompletedTask;
			try
			{
				// Not waited for, since the delayed reply cannot arrive while it is held.
				OpenProfile(1007, "Елена", false);
				var page = OpenProfile(1003, "Мария");
				var photos = JArray.Parse(TestApp.Call(cb => PhotoDAL.GetUserPhotosAsync(cb, 1003))).Select(p => (string)p["id"]).ToList();
				// The second profile is fully shown before the first one's replies are let
				// through.
				TestApp.WaitFor(() => page.ListPhotos.Items?.Select(p => p.Id).SequenceEqual(photos) == true);
				// Releases the held replies for 1007, which now arrive after those for 1003.
				late.SetResult(true);
				// For two seconds, checked every 50 ms, the photos and the questionnaire's user
				// must stay those of 1003.
				for (var until = DateTime.Now.AddSeconds(2); DateTime.Now < until; System.Threading.Thread.Sleep(50))
					Assert.True(TestApp.Run(() => page.ListPhotos.Items.Select(p => p.Id).SequenceEqual(photos) && TestApp.Find<DateFormTabbed>(page).User.Id == 1003), "Елена's reply changed Мария's profile");
			}
			finally
			{
				// Reset and released in finally, so a failed assertion leaves neither later
				// requests nor the held task waiting.
				TorteZa.Server.Program.Hold = null;
				late.TrySetResult(true);
			}
		}

		[Fact]
		public void FavouriteAddedOnAProfileIsListedAndRemovedFromThere()
		{
			TestApp.SignIn("andrey@example.com", "andrey123");
			var page = OpenProfile(1010, "Артём");
			// The profile's view model type is not public, so IsFavorite is read by name.
			Assert.False(TestApp.Run(() => (bool)Member(page, "IsFavorite")));
			// Index 0 of the header's image buttons is the favourite star.
			TestApp.Run(() => HeaderButtons(page)[0].BtnImpl.SendClicked());
			TestApp.WaitFor(() => (bool)Member(page, "IsFavorite"));

			var favourites = OpenFavourites();
			TestApp.WaitFor(() => favourites.Items?.Any(u => u.Id == 1010) == true);

			// Тимур's favourites are his alone.
			TestApp.SignIn("timur@example.com", "timur123");
			// Under another account, 1001 shows the grid has loaded, and 1010 must be missing.
			favourites = OpenFavourites();
			TestApp.WaitFor(() => favourites.Items?.Any(u => u.Id == 1001) == true);
			Assert.DoesNotContain(TestApp.Run(() => favourites.Items.ToList()), u => u.Id == 1010);

			TestApp.SignIn("andrey@example.com", "andrey123");
			favourites = OpenFavourites();
			TestApp.WaitFor(() => favourites.Items?.Any(u => u.Id == 1010) == true);
			// Opening the profile from the favourites grid shows the star already set.
			TestApp.Run(() => favourites.NotifyItemSelected(favourites.Items.First(u => u.Id == 1010)));
			page = TestApp.WaitForPage<PersonScreenPage2>();
			TestApp.WaitFor(() => page.LblTitleName.Text?.StartsWith("Артём") == true && (bool)Member(page, "IsFavorite"));
			// The same star removes the favourite.
			TestApp.Run(() => HeaderButtons(page)[0].BtnImpl.SendClicked());
			TestApp.WaitFor(() => !(bool)Member(page, "IsFavorite"));

			favourites = OpenFavourites();
			// The grid is reloaded on opening and no longer lists 1010.
			TestApp.WaitFor(() => favourites.Items?.Any(u => u.Id == 1010) == false);
			// Also gone on the server, checked on the first page of 20.
			Assert.DoesNotContain(1010, JArray.Parse(TestApp.Call(cb => UserDAL.GetFavoriteUsersAsync(cb, 0, 20))).Select(u => (int)u["Id"]));
		}

		[Fact]
		public void BlackListBansAndUnbansFromTheProfilePanel()
		{
			TestApp.SignIn("andrey@example.com", "andrey123");
			var page = OpenProfile(1003, "Мария");
			// Index 1 of the header's image buttons shows the ban panel.
			TestApp.Run(() => HeaderButtons(page)[1].BtnImpl.SendClicked());
			var ban = TestApp.Run(() => PanelButton(page, "Добавить в черный список"));
			Assert.True(TestApp.Run(() => page.RltBan.IsVisible));

			TestApp.Run(() => ban.BtnImpl.SendClicked());
			// The panel's button toggles: after a ban it is relabelled, which is checked by
			// finding the same button under the new text.
			TestApp.WaitFor(() => PanelButton(page, "Убрать из черного списка") == ban);
			// The server's flag for user 1003, as seen by the caller.
			Assert.True((bool)User(1003)["IsBaned"]);

			TestApp.Run(() => ban.BtnImpl.SendClicked());
			TestApp.WaitFor(() => PanelButton(page, "Добавить в черный список") == ban);
			// The second tap unbans.
			Assert.False((bool)User(1003)["IsBaned"]);
		}

		[Fact]
		public void ComplaintIsPrefilledFollowsTheTopicAndGetsTheServersAnswer()
		{
			TestApp.SignIn("andrey@example.com", "andrey123");
			var page = OpenProfile(1008, "Руслан");
			TestApp.Run(() => HeaderButtons(page)[1].BtnImpl.SendClicked());
			TestApp.Run(() => PanelButton(page, "Пожаловаться").BtnImpl.SendClicked());
			var form = TestApp.WaitForPage<ComplainScreenPage2>();
			// Opened from a profile, the form starts on the user-complaint topic, with the
			// template ending in that user's id.
			Assert.Equal(("Жалоба на пользователя", Template + 1008), Form(form));
			// The name field starts with the sender's name followed by a comma.
			Assert.StartsWith("Андрей, ", TestApp.Run(() => form.EntryYourNameControl.Text));

			ChooseTopic(form, "Предложения и пожелания");
			// Another topic clears the prefilled text.
			Assert.Equal(("Предложения и пожелания", ""), Form(form));
			ChooseTopic(form, "Жалоба на пользователя");
			// Returning to the complaint topic restores the template.
			Assert.Equal(("Жалоба на пользователя", Template + 1008), Form(form));

			Send(form, "Оскорбляет в переписке");
			// After sending, the app returns to the profile the form was opened from.
			TestApp.WaitFor(() => TestApp.Root.Detail == page);
		}

		[Fact]
		public void ProblemReportNeedsTextAndGetsTheServersAnswer()
		{
			TestApp.SignIn("gulnaz@example.com", "gulnaz123");
			TestApp.OpenFromMenu("Сообщить об ошибке");
			var form = TestApp.WaitForPage<ComplainScreenPage2>();
			// Opened from the menu, the form starts on the technical-problems topic with an empty
			// text.
			Assert.Equal(("Технические проблемы с приложением", ""), Form(form));
			// Sending is disabled until text is entered.
			Assert.False(TestApp.Run(() => form.CbtnSendComplainControl.BtnImpl.IsEnabled));

			Send(form, "Не открываются фотографии");
		}

		[Fact]
		public void RatePromptShowsAfterTheConfiguredTimeRemindsLaterAndOpensTheStore()
		{
			TestApp.SignIn("gulnaz@example.com", "gulnaz123");
			OpenProfile(1010, "Артём");
			// The prompt appears after a configured delay, so the wait here gets a longer limit.
			TestApp.WaitFor(() => TestApp.RatePrompt != null, 20);
			var first = TestApp.RatePrompt;
			// The prompt offers exactly these four answers, in this order.
			Assert.Equal(new[] { "Мне нравится", "Напомнить позже", "Не напоминать", "Плохое приложение" }, first.Buttons);

			// "Напомнить позже" brings the prompt back later as a new object.
			first.SetResult("Напомнить позже");
			TestApp.WaitFor(() => TestApp.RatePrompt != first, 20);
			TestApp.RatePrompt.SetResult("Мне нравится");
			// "Мне нравится" opens the app's page in the Android market.
			TestApp.WaitFor(() => FormsPlatform.OpenedUri?.OriginalString == "market://details?id=torteza.droid");
			// The answer is kept for the next start, which then doesn't ask.
			Assert.NotNull(TorteZa.Data.TorteZaDatabase.GetItem("cik-rateprompt"));
		}

		/// <summary>
		/// Opens the person's profile by a tap in "Самые красивые"; unless loaded is false, waits
		/// for the questionnaire too.
		/// </summary>
		static PersonScreenPage2 OpenProfile(int id, string name, bool loaded = true)
		{
			TestApp.OpenFromMenu("Самые красивые");
			// The detail page must be the list titled "Самые красивые" before its grid is looked
			// up.
			TestApp.WaitFor(() => TestApp.Root.Detail is SearchResultScreenPage2 list && list.LblNameControl.Text == "Самые красивые");
			var grid = TestApp.Run(() => TestApp.Find<PersonGridListView>(TestApp.Root.Detail));
			// The grid fills only after the page shows.
			TestApp.WaitFor(() => grid.Items?.Any(u => u.Id == id) == true);
			// The page is reused and reloads the member on each visit: it is ready once the member
			// loaded now is shown, not the one shown before.
			var (page, before) = TestApp.Run(() =>
			{
				grid.NotifyItemSelected(grid.Items.First(u => u.Id == id));
				var shown = (PersonScreenPage2)TestApp.Root.Detail;
				return (shown, TestApp.Find<DateFormTabbed>(shown)?.User);
			});
			// With loaded false only the title is awaited, for a profile whose record may be held
			// back.
			TestApp.WaitFor(() => page.LblTitleName.Text?.StartsWith(name) == true && (!loaded || TestApp.Find<DateFormTabbed>(page)?.User is TorteZa.Models.UserV1 user && user != before && user.Id == id));
			return page;
		}

		/// <summary>
		/// The "Избранные" grid, opened from the menu.
		/// </summary>
		static PersonGridListView OpenFavourites()
		{
			TestApp.OpenFromMenu("Избранные");
			// The favourites page is recognised by the type of its view model.
			TestApp.WaitFor(() => TestApp.Root.Detail.BindingContext is FavoritesScreenViewModel);
			return TestApp.Run(() => TestApp.Find<PersonGridListView>(TestApp.Root.Detail));
		}

		/// <summary>
		/// The favourite star and the button that opens the ban panel, in the profile's header.
		/// </summary>
		static ContentButton[] HeaderButtons(PersonScreenPage2 page) =>
			page.RelativeLayoutMainRegion.Children.OfType<ContentButton>().Where(b => b.Content is Image).ToArray();

		/// <summary>
		/// Finds the button in the ban panel that holds a label with exactly this text; the result
		/// is null when there is none, which the ban test's waits rely on while the label changes.
		/// </summary>
		static ContentButton PanelButton(PersonScreenPage2 page, string text) =>
			TestApp.Find<ContentButton>(page.RltBan, b => Find<Label>(b, text) != null);

		/// <summary>
		/// The subject button opens the topic choices as buttons, and the one whose trimmed text
		/// matches is tapped.
		/// </summary>
		static void ChooseTopic(ComplainScreenPage2 form, string topic) => TestApp.Run(() =>
		{
			form.CbtnSubjectChoiceControl.BtnImpl.SendClicked();
			TestApp.Find<Button>(form, b => b.Text?.Trim() == topic).SendClicked();
		});

		/// <summary>
		/// The topic and the text the support form shows.
		/// </summary>
		static (string, string) Form(ComplainScreenPage2 form) =>
			TestApp.Run(() => (((Label)form.EntryComplainSubjectControl).Text, form.EntryComplainControl.Text));

		/// <summary>
		/// Types the text, taps "Отправить" and expects the server's answer and the way back.
		/// </summary>
		static void Send(ComplainScreenPage2 form, string text)
		{
			TestApp.Run(() =>
			{
				// Typing text enables the send button, which the form keeps disabled while the
				// text is empty.
				form.EntryComplainControl.Text = text;
				Assert.True(form.CbtnSendComplainControl.BtnImpl.IsEnabled);
				form.CbtnSendComplainControl.BtnImpl.SendClicked();
			});
			var alert = TestApp.Next<AlertArguments>();
			// The server's answer comes back as this alert.
			Assert.Equal(("Служба поддержки", "Ваше сообщение отправлено"), (alert.Title, alert.Message));
			alert.SetResult(true);
			// The form closes once the alert is answered.
			TestApp.WaitFor(() => TestApp.Root.Detail != form);
		}

		/// <summary>
		/// Matches only a label whose whole text is equal to the given text.
		/// </summary>
		static T Find<T>(Element root, string text) where T : Label => TestApp.Find<T>(root, label => label.Text == text);

		/// <summary>
		/// A property or field of the page's view model (the profile's is internal).
		/// </summary>
		static object Member(Page page, string name)
		{
			var vm = page.BindingContext;
			// Tries a public property of that name first, then a public field, for members the
			// view model declares as fields.
			return vm.GetType().GetProperty(name)?.GetValue(vm) ?? vm.GetType().GetField(name).GetValue(vm);
		}


		/// <summary>
		/// The ids the server recommends to the signed-in user now.
		/// </summary>
		static int[] Recommended() =>
			JArray.Parse(TestApp.Call(cb => UserDAL.GetRecomendedUsersAsync(cb, UserDAL.CurrentUserId))).Select(u => (int)u["Id"]).ToArray();

		/// <summary>
		/// The user as the server has it now, flags relative to the signed-in user.
		/// </summary>
		static JObject User(int id) => JObject.Parse(TestApp.Call(cb => UserDAL.GetUserByIdAsync(cb, id, true)));
	}
}
