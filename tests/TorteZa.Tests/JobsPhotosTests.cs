using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Com.Telerik.Widget.List;
using TorteZa.DAL;
using TorteZa.Droid;
using TorteZa.Droid.CustomRenderer;
using TorteZa.ViewModels.CommonPages;
using TorteZa.ViewModels.PaymentPages;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using TorteZa.Views._UserControls;
using TorteZa.Views.CommonPages;
using TorteZa.Views.PaymentPages;
using TorteZa.Views.UserListPages;
using TorteZa.Views.UserPages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XLabs.Forms.Controls;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// J17-J23: the photo viewer, ratings, comments, own photos and the own questionnaire, as Елена
	/// (1007, 12 лав, 600 MP), on her own photos and on the photo of Гульназ (1005).
	/// </summary>
	[Collection("App")]
	public class JobsPhotosTests
	{
		const string GulnazPhoto = "5930360100e6f39f75f4603ddf3fb9fd";

		[Fact]
		public void OwnProfileFromTheMenuShowsPhotosAndQuestionnaireFromTheServer()
		{
			var signedIn = SignIn();
			var server = User();
			TestApp.Run(() => TestApp.Find<ContentButton>(TestApp.Root.Master, b => b.Content is Image image && image.AutomationId == "Avatar").BtnImpl.SendClicked());
			// Sign-in already shows a MyScreenPage2, so the wait is for a different one.
			TestApp.WaitFor(() => TestApp.Root.Detail is MyScreenPage2 && TestApp.Root.Detail != signedIn);
			var page = (MyScreenPage2)TestApp.Shown;
			var vm = TestApp.Run(() => (MyScreenViewModel)page.BindingContext);
			var photos = PhotoIds(1007);
			TestApp.WaitFor(() => vm.Photos.Select(p => p.Id).SequenceEqual(photos));
			Assert.Equal(photos.Length + " фото", TestApp.Run(() => vm.PhotosText));
			// The carousel takes the whole page.
			TestApp.Run(() => Assert.Equal(((int)page.Width, (int)page.Height), (page.ListPhotos.DisplayWidth, page.ListPhotos.DisplayHeight)));
			Assert.True(TestApp.Run(() => TestApp.Find<Label>(page, l => l.Text == (string)server["QuestAboutme"]) != null));
		}

		[Fact]
		public void ViewerPagesThroughThePhotosWithTheirCommentCounts()
		{
			var profile = SignIn();
			var photos = Photos(1007);
			TestApp.WaitFor(() => profile.ListPhotos.Items.Count() == photos.Count);
			Render(profile.ListPhotos);
			TestApp.Run(() =>
			{
				// Rewinding to the first photo first makes one step right land on the second,
				// whichever photo the carousel started on.
				while (profile.ListPhotos.IsHavePrevious)
					profile.btnLeft.BtnImpl.SendClicked();
				profile.btnRight.BtnImpl.SendClicked();
			});
			Assert.Equal(("2/" + photos.Count, true), TestApp.Run(() => (profile.lblPhotoCount.Text, profile.btnLeft.IsVisible)));

			TestApp.Run(() => profile.ListPhotos.NotifyItemSelected2(profile.ListPhotos, EventArgs.Empty));
			var viewer = Viewer(photos);
			var vm = TestApp.Run(() => (PhotosScreenViewModel)viewer.BindingContext);
			Assert.Equal(("2/" + photos.Count, (string)photos[1]["id"], (string)photos[1]["commentCount"]), TestApp.Run(() => (vm.PhotoNumber, vm.PhotoId, vm.CommentCount)));
			// A swipe toward the previous photo, then two toward the next: the first photo has none
			// before it.
			TestApp.Run(() => carousel.Control.Fling(-3000, 0));
			Assert.Equal(("1/" + photos.Count, (string)photos[0]["id"], (string)photos[0]["commentCount"]), TestApp.Run(() => (vm.PhotoNumber, vm.PhotoId, vm.CommentCount)));
			// Fling returns false when there is no photo in that direction.
			Assert.False(TestApp.Run(() => carousel.Control.Fling(-3000, 0)));
			TestApp.Run(() => carousel.Control.Fling(3000, 0));
			Assert.Equal(("2/" + photos.Count, (string)photos[1]["id"]), TestApp.Run(() => (vm.PhotoNumber, vm.PhotoId)));

			TestApp.Run(() => viewer.ListPhotos.NotifyExitRequested());
			// Leaving the viewer brings a new profile page, not the one it was opened from.
			TestApp.WaitFor(() => TestApp.Root.Detail is MyScreenPage2 page && page != profile);
		}

		[Fact]
		public void FreeRatingIsSentAndItsAnswerShown()
		{
			SignIn();
			var viewer = GulnazViewer();
			TestApp.Run(() => ((ContentButton)viewer.SlRating.Children[2]).BtnImpl.SendClicked());
			var sheet = TestApp.Next<ActionSheetArguments>();
			Assert.Equal("Оценка: 3 принята", sheet.Title);
			sheet.SetResult("OK");
		}

		[Fact]
		public void PaidRatingGoesThroughPaymentWithItsCode()
		{
			SignIn();
			var mp = (int)User()["MP"];
			var viewer = GulnazViewer();
			TestApp.Run(() => ((ContentButton)viewer.SlRating.Children[5]).BtnImpl.SendClicked());
			var payment = TestApp.WaitForPage<PaymentScreenPage2>();
			Assert.Equal("58810", TestApp.Run(() => ((PaymentScreenViewModel)payment.BindingContext).Code));
			TestApp.Run(() =>
			{
				TestApp.Find<BindableRadioGroup>(payment).SelectedIndex = 1;
				payment.CbtnSendGiftControl.BtnImpl.SendClicked();
			});
			var result = TestApp.Next<AlertArguments>();
			Assert.Equal("Результат", result.Title);
			Assert.Equal("Фотография оценена на 10 баллов. Списано 150 баллов модерации", result.Message);
			result.SetResult(true);
			// The MP drop matches the 150 named in the message.
			Assert.Equal(mp - 150, (int)User()["MP"]);
			TestApp.WaitForPage<PersonScreenPage2>();
		}

		[Fact]
		public void CommentIsPostedAndDeletedByItsAuthor()
		{
			SignIn();
			var shown = Comments(GulnazPhoto).Length;
			var comments = GulnazComments();
			var vm = TestApp.Run(() => (PhotoCommentsTelerikScreenViewModel)comments.BindingContext);
			var list = RenderComments(comments);
			TestApp.WaitFor(() => vm.Messages.Count == shown);
			Post(comments, "Очень красиво!");
			TestApp.WaitFor(() => vm.Messages.Any(m => m.MesText == "Очень красиво!" && m.CommentId != ""));
			var mine = TestApp.Run(() => vm.Messages.Last());
			Assert.Equal("Очень красиво!", mine.MesText);
			Assert.Equal(("Елена", true), (mine.AuthorName, mine.IsMyComment));
			Assert.Contains("Очень красиво!", Comments(GulnazPhoto));

			SwipeAway(list, "Очень красиво!");
			TestApp.WaitFor(() => comments.ListComments.DeletedItemsIds.Contains(mine.CommentId));
			TestApp.WaitForServer(() => !Comments(GulnazPhoto).Contains("Очень красиво!"));
		}

		[Fact]
		public void AnotherUsersCommentOnAnotherUsersPhotoIsNotDeleted()
		{
			SignIn();
			var comments = GulnazComments();
			var vm = TestApp.Run(() => (PhotoCommentsTelerikScreenViewModel)comments.BindingContext);
			TestApp.WaitFor(() => vm.Messages.Any(m => m.AuthorId != 1007));
			var other = TestApp.Run(() => vm.Messages.First(m => m.AuthorId != 1007));
			Assert.False(other.IsMyComment);
			TestApp.Run(() => comments.ListComments.NotifyDeleteRequested(other));
			var sheet = TestApp.Next<ActionSheetArguments>();
			Assert.Equal("У вас нет прав для удаления данного комментария", sheet.Title);
			sheet.SetResult("OK");
			Assert.Contains(other.MesText, Comments(GulnazPhoto));
		}

		[Fact]
		public void CommentsOpenedWithoutAConnectionComeWithALaterPoll()
		{
			SignIn();
			var viewer = GulnazViewer();
			// The last five in their original order; fewer if the photo has fewer.
			var newest = Comments(GulnazPhoto).Reverse().Take(5).Reverse().ToArray();
			// The first load and then the first poll find no connection.
			Unreachable(() => TestApp.Run(() => TestApp.Find<ContentButton>(viewer.SlCommentsControls).BtnImpl.SendClicked()), "count=5");
			var comments = TestApp.WaitForPage<PhotoCommentsTelerikScreenPage2>();
			var vm = TestApp.Run(() => (PhotoCommentsTelerikScreenViewModel)comments.BindingContext);
			TestApp.WaitFor(() => vm.Messages.Select(m => m.MesText).SequenceEqual(newest));
		}

		[Fact]
		public void ACommentTheServerRefusesLetsTheNextOnesGo()
		{
			SignIn();
			var photo = (string)JObject.Parse(PhotoDAL.UploadPhoto(Jpeg()))["ID"];
			var own = OwnComments();
			// OwnComments opens the last of her photos, which is the one just uploaded.
			Assert.Contains(photo, TestApp.Run(() => ((PhotoCommentsTelerikScreenViewModel)own.BindingContext).PhotoUri.ToString()));
			// Елена deletes the photo on her other phone before she comments on it here.
			TestApp.Call(cb => PhotoDAL.DeletePhotoAsync(cb, photo));
			Post(own, "Комментарий к удалённому фото");
			Post(GulnazComments(), "Комментарий после отказа");
			try
			{
				// The second comment must reach the server even though the one before it was
				// refused.
				TestApp.WaitForServer(() => Comments(GulnazPhoto).Contains("Комментарий после отказа"));
			}
			finally
			{
				DeleteComments(GulnazPhoto);
			}
		}

		[Fact]
		public void ACommentGoesOnlyToTheListOfItsPhotoOnTheScreenShown()
		{
			SignIn();
			var shown = Comments(GulnazPhoto);
			var first = GulnazComments();
			var earlier = TestApp.Run(() => (PhotoCommentsTelerikScreenViewModel)first.BindingContext);
			TestApp.WaitFor(() => earlier.Messages.Count == shown.Length);
			var comments = GulnazComments();
			try
			{
				// Sent without a connection, the comment goes with the retry, once Елена is on the
				// comments of her own photo.
				Unreachable(() => Post(comments, "Комментарий без связи"), "SendComment");
				var own = OwnComments();
				var vm = TestApp.Run(() => (PhotoCommentsTelerikScreenViewModel)own.BindingContext);
				// Reaching the server proves the retry was sent while another screen was shown.
				TestApp.WaitForServer(() => Comments(GulnazPhoto).Contains("Комментарий без связи"));
				Post(own, "Комментарий к своему фото");
				TestApp.WaitFor(() => vm.Messages.Any(m => m.MesText == "Комментарий к своему фото" && m.CommentId != ""));
				// The retried comment must not land in the list of the screen now shown.
				Assert.DoesNotContain(TestApp.Run(() => vm.Messages.ToList()), m => m.MesText == "Комментарий без связи");
				// Nor is it added to the earlier screen of the same photo.
				Assert.Equal(shown, TestApp.Run(() => earlier.Messages.Select(m => m.MesText).ToArray()));
			}
			finally
			{
				DeleteComments(GulnazPhoto);
				// The last of her photos is the one OwnComments opened.
				DeleteComments(PhotoIds(1007).Last());
			}
		}

		[Fact]
		public void OlderCommentsLoadFromTheHeaderAfterCommentsArePosted()
		{
			SignIn();
			// More than the ten that the screen loads first and a full older page of a hundred.
			Enumerable.Range(Comments(GulnazPhoto).Length, Math.Max(0, 112 - Comments(GulnazPhoto).Length))
				.ToList().ForEach(i => TestApp.Call(cb => CommentDAL.SendComment(cb, "Комментарий " + i, GulnazPhoto)));
			try
			{
				var comments = GulnazComments();
				var vm = TestApp.Run(() => (PhotoCommentsTelerikScreenViewModel)comments.BindingContext);
				var list = RenderComments(comments);
				TestApp.WaitFor(() => vm.Messages.Count == 10);
				Post(comments, "Комментарий первый");
				Post(comments, "Комментарий второй");
				TestApp.WaitFor(() => new[] { "Комментарий первый", "Комментарий второй" }.All(text => vm.Messages.Any(m => m.MesText == text && m.CommentId != "")));
				// The header offers older comments because the photo has more than the ten shown.
				Assert.Equal("Показать предыдущие комментарии", TestApp.Run(() => comments.ListComments.Header));
				SwipeAway(list, "Комментарий первый");
				TestApp.WaitFor(() => vm.Messages.All(m => m.MesText != "Комментарий первый"));
				// The older page finds no connection: the list stays and the poll goes on.
				Unreachable(() => TestApp.Run(() => list.HeaderView.FindViewById(Resource.Id.lblHeader).PerformClick()), "count=100");
				TestApp.Call(cb => CommentDAL.SendComment(cb, "Комментарий с телефона", GulnazPhoto));
				TestApp.WaitFor(() => vm.Messages.Any(m => m.MesText == "Комментарий с телефона"));

				// One more from the phone, not polled yet, moves the older page by one: it brings one
				// comment already shown and is still a full page.
				TestApp.Call(cb => CommentDAL.SendComment(cb, "Комментарий с телефона ещё", GulnazPhoto));
				TestApp.Run(() => list.HeaderView.FindViewById(Resource.Id.lblHeader).PerformClick());
				// Before the click 12 rows show: the first 10, "второй" and the one polled from
				// the phone. The page of 100 adds 99 new ones, as one is already shown, giving at
				// least 111.
				TestApp.WaitFor(() => vm.Messages.Count >= 111);
				Assert.Equal("Показать предыдущие комментарии", TestApp.Run(() => comments.ListComments.Header));
				// With the overlap, the previous page was full, so one more page is asked for; it
				// brings the rest.
				TestApp.Run(() => list.HeaderView.FindViewById(Resource.Id.lblHeader).PerformClick());
				var all = Comments(GulnazPhoto);
				TestApp.WaitFor(() => vm.Messages.Count == all.Length);
				Assert.Equal(all, TestApp.Run(() => vm.Messages.Select(m => m.MesText).ToArray()));
				// The header is empty once every comment on the server is in the list.
				Assert.Equal("", TestApp.Run(() => comments.ListComments.Header));
			}
			finally
			{
				DeleteComments(GulnazPhoto);
			}
		}

		[Fact]
		public void OwnPhotoIsMadeMainAndDeletedFromTheViewerMenu()
		{
			SignIn();
			// Uploaded after signing in; signing in again gives a profile page whose list matches
			// the server after the upload.
			if (PhotoIds(1007).Length < 3)
				PhotoDAL.UploadPhoto(Jpeg());
			var profile = SignIn();
			var photos = Photos(1007);
			TestApp.WaitFor(() => profile.ListPhotos.Items.Count() == photos.Count);
			TestApp.Run(() => profile.ListPhotos.NotifyItemSelected2(profile.ListPhotos, EventArgs.Empty));
			var viewer = Viewer(photos);
			var vm = TestApp.Run(() => (PhotosScreenViewModel)viewer.BindingContext);
			// Her own photo has no rating buttons.
			Assert.Null(TestApp.Run(() => TestApp.Find<ContentButton>(viewer.SlRating)));
			var shown = TestApp.Run(() => vm.PhotoId);
			Assert.Equal("Фото сделано главным", FromViewerMenu(viewer, "Сделать главной").Title);
			// The main photo comes first in the server's list.
			Assert.Equal(shown, PhotoIds(1007)[0]);

			// A positive velocity moves to the next photo, a negative one to the previous, so this
			// reaches a neighbour whichever end the viewer is at.
			TestApp.Run(() => carousel.Control.Fling(viewer.ListPhotos.IsHaveNext ? 3000 : -3000, 0));
			shown = TestApp.Run(() => vm.PhotoId);
			Assert.Equal("Фото удалено", FromViewerMenu(viewer, "Удалить фото").Title);
			Assert.DoesNotContain(shown, PhotoIds(1007));
		}

		[Fact]
		public void PhotoPickedOrTakenIsUploadedAndShownOnTheProfile()
		{
			var profile = SignIn();
			var vm = TestApp.Run(() => (MyScreenViewModel)profile.BindingContext);
			var before = PhotoIds(1007).Length;
			// CrossMedia.Photo is static; the finally resets it to null, the state in which taking
			// a photo reports that no camera is found.
			Plugin.Media.CrossMedia.Photo = Jpeg;
			try
			{
				Upload(profile, " Выбрать фото ");
				var added = TestApp.Next<AlertArguments>();
				Assert.Equal(("Фото", "Фото добавлено!"), (added.Title, added.Message));
				added.SetResult(true);
				Assert.Equal(before + 1, PhotoIds(1007).Length);
				TestApp.WaitFor(() => vm.Photos.Count == before + 1);

				Upload(profile, "Сделать снимок");
				added = TestApp.Next<AlertArguments>();
				Assert.Equal(("Фото", "Фото добавлено!"), (added.Title, added.Message));
				added.SetResult(true);
				TestApp.WaitFor(() => vm.Photos.Count == before + 2);
			}
			finally
			{
				Plugin.Media.CrossMedia.Photo = null;
			}
		}

		[Fact]
		public void TakingAPhotoWithoutACameraSaysSo()
		{
			var profile = SignIn();
			Upload(profile, "Сделать снимок");
			var alert = TestApp.Next<AlertArguments>();
			Assert.Equal(("Не найденакамера", "Не обнаружена доступная камера!"), (alert.Title, alert.Message));
			alert.SetResult(true);
		}

		[Fact]
		public void ProfileFormIsSavedAndShownOnTheProfile()
		{
			var profile = SignIn();
			var before = User();
			var about = "Архитектор, " + Guid.NewGuid().ToString("N").Substring(0, 6);
			TestApp.Run(() => profile.btnEditDating.BtnImpl.SendClicked());
			var form = TestApp.Run(() => TestApp.Find<DateForm1>(profile));
			TestApp.Run(() => TestApp.Find<ContentButton>(form, b => b.Content is Label label && label.Text == "Санкт-Петербург").BtnImpl.SendClicked());
			// The three sheets come one after another: country, region, city.
			foreach (var place in new[] { "Россия", "Татарстан", "Казань" })
				TestApp.Next<ActionSheetArguments>().SetResult(place);
			TestApp.WaitFor(() => TestApp.Find<ContentButton>(form, b => b.Content is Label label && label.Text == "Казань") != null);
			TestApp.Run(() =>
			{
				TestApp.Find<MyEditor>(form, e => e.Text == form.User.QuestAboutme).Text = about;
				// Saved on a phone with Russian regional settings.
				var culture = CultureInfo.CurrentCulture;
				CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
				try
				{
					TestApp.Find<ContentButton>(form, b => b.Content == form.imgSave).BtnImpl.SendClicked();
				}
				finally
				{
					CultureInfo.CurrentCulture = culture;
				}
			});
			var saved = TestApp.Next<AlertArguments>();
			Assert.Equal(("Сохранение", "данные отправлены"), (saved.Title, saved.Message));
			saved.SetResult(true);
			var after = User();
			Assert.Equal((about, (string)before["DateBirth"], "347_3073_37774"), ((string)after["QuestAboutme"], (string)after["DateBirth"], (string)after["Location"]));
			TestApp.WaitFor(() => TestApp.Root.Detail is MyScreenPage2 page && page != profile && TestApp.Find<Label>(page, l => l.Text == about) != null);
		}

		[Fact]
		public void AnswersArePickedWithTheCurrentOneMarkedAndLeavingEditModeSavesThem()
		{
			var profile = SignIn();
			var user = User();
			TestApp.Run(() =>
			{
				profile.btnEditDating.BtnImpl.SendClicked();
				profile.CbtnTabButton2.BtnImpl.SendClicked();
				TestApp.Find<ContentButton>(TestApp.Find<DateForm2>(profile), b => b.ClassId == "Национальность").BtnImpl.SendClicked();
			});
			var sheet = TestApp.Next<ActionSheetArguments>();
			Assert.Equal("Национальность", sheet.Title);
			Assert.Contains("✓ " + (string)user["QuestNationality"], sheet.Buttons);
			// The current answer is the one marked "✓ ", so the first unmarked button is always a
			// change.
			var nationality = sheet.Buttons.First(b => !b.StartsWith("✓ "));
			sheet.SetResult(nationality);
			// The answer just picked is the one marked when the question is opened again.
			ActionSheetArguments ReligionRelation()
			{
				TestApp.Run(() => TestApp.Find<ContentButton>(TestApp.Find<DateForm2>(profile), b => b.ClassId == "Отношение к религии").BtnImpl.SendClicked());
				return TestApp.Next<ActionSheetArguments>();
			}
			sheet = ReligionRelation();
			var relation = sheet.Buttons.First(b => !b.StartsWith("✓ "));
			sheet.SetResult(relation);
			sheet = ReligionRelation();
			Assert.Contains("✓ " + relation, sheet.Buttons);
			sheet.SetResult("Отмена");
			TestApp.Run(() =>
			{
				profile.CbtnTabButton3.BtnImpl.SendClicked();
				TestApp.Find<ContentButton>(TestApp.Find<DateForm3>(profile), b => b.ClassId == "Цель знакомства").BtnImpl.SendClicked();
			});
			sheet = TestApp.Next<ActionSheetArguments>();
			var goal = sheet.Buttons.First(b => !b.StartsWith("✓ "));
			sheet.SetResult(goal);

			// Tapping edit again leaves edit mode, which saves all three tabs.
			TestApp.Run(() => profile.btnEditDating.BtnImpl.SendClicked());
			var saved = TestApp.Next<AlertArguments>();
			Assert.Equal(("Сохранение", "данные отправлены"), (saved.Title, saved.Message));
			saved.SetResult(true);
			// The three saves go at once and the message comes with the first answer.
			TestApp.WaitForServer(() => (string)(user = User())["QuestNationality"] == nationality && (string)user["QuestReligionRelation"] == relation && (string)user["QuestMeetingFor"] == goal);
		}

		[Fact]
		public void ASaveWithoutConnectionSaysTheDataIsNotSaved()
		{
			var profile = SignIn();
			TestApp.Run(() => profile.btnEditDating.BtnImpl.SendClicked());
			// The save button of the profile form, then the ones of the answers and partner tabs.
			foreach (var tab in new[] { profile.CbtnTabButton1, profile.CbtnTabButton2, profile.CbtnTabButton3 })
			{
				Unreachable(() => TestApp.Run(() =>
				{
					tab.BtnImpl.SendClicked();
					// Each tab has its own save image; the button is found by that image.
					var image = tab == profile.CbtnTabButton1 ? TestApp.Find<DateForm1>(profile).imgSave : tab == profile.CbtnTabButton2 ? TestApp.Find<DateForm2>(profile).imgSave : TestApp.Find<DateForm3>(profile).imgSave;
					TestApp.Find<ContentButton>(profile, b => b.Content == image).BtnImpl.SendClicked();
				}), "SaveDateForm");
				var alert = TestApp.Next<AlertArguments>();
				Assert.Equal(("Сохранение", "данные не сохранены"), (alert.Title, alert.Message));
				alert.SetResult(true);
			}
		}

		/// <summary>
		/// Opens the owner's menu (⋮) of the viewer, taps the item and returns the answer shown.
		/// </summary>
		static ActionSheetArguments FromViewerMenu(PhotosScreenPage viewer, string item)
		{
			TestApp.Run(() =>
			{
				// The ⋮ button is the first ContentButton whose content is a StackLayout.
				TestApp.Find<ContentButton>(viewer, b => b.Content is StackLayout).BtnImpl.SendClicked();
				TestApp.Find<Button>(viewer, b => b.Text == item).SendClicked();
			});
			var sheet = TestApp.Next<ActionSheetArguments>();
			sheet.SetResult("OK");
			return sheet;
		}

		static MyScreenPage2 SignIn() => TestApp.SignIn("elena@example.com", "elena123");

		/// <summary>
		/// Taps "add photo" on the own profile and answers the question with the given button.
		/// </summary>
		static void Upload(MyScreenPage2 profile, string button)
		{
			TestApp.Run(() => profile.btnAddPhoto.BtnImpl.SendClicked());
			var question = TestApp.Next<AlertArguments>();
			Assert.Equal("Новое фото", question.Title);
			// True answers with the accept button, anything else with the other one, so the text
			// must match Accept exactly, spaces included.
			question.SetResult(button == question.Accept);
		}

		/// <summary>
		/// Гульназ's photo in the viewer, reached as a user does: "Самые красивые", her tile, her photo.
		/// </summary>
		static PhotosScreenPage GulnazViewer()
		{
			TestApp.OpenFromMenu("Самые красивые");
			var list = TestApp.WaitForPage<SearchResultScreenPage2>();
			var grid = TestApp.Run(() => TestApp.Find<PersonGridListView>(list));
			TestApp.WaitFor(() => grid.Items.Any(u => u.Id == 1005));
			TestApp.Run(() => grid.NotifyItemSelected(grid.Items.First(u => u.Id == 1005)));
			var person = TestApp.WaitForPage<PersonScreenPage2>();
			TestApp.WaitFor(() => person.ListPhotos.Items.Any(p => p.Id == GulnazPhoto));
			TestApp.Run(() => person.ListPhotos.NotifyItemSelected2(person.ListPhotos, EventArgs.Empty));
			return Viewer(Photos(1005));
		}

		/// <summary>
		/// The comments of Гульназ's photo, opened from the viewer's comment bubble.
		/// </summary>
		static PhotoCommentsTelerikScreenPage2 GulnazComments()
		{
			var viewer = GulnazViewer();
			TestApp.Run(() => TestApp.Find<ContentButton>(viewer.SlCommentsControls).BtnImpl.SendClicked());
			return TestApp.WaitForPage<PhotoCommentsTelerikScreenPage2>();
		}

		/// <summary>
		/// The comments of Елена's last photo, opened from her profile (the menu's avatar) through
		/// the viewer.
		/// </summary>
		static PhotoCommentsTelerikScreenPage2 OwnComments()
		{
			var shown = TestApp.Shown;
			TestApp.Run(() => TestApp.Find<ContentButton>(TestApp.Root.Master, b => b.Content is Image image && image.AutomationId == "Avatar").BtnImpl.SendClicked());
			TestApp.WaitFor(() => TestApp.Root.Detail is MyScreenPage2 && TestApp.Root.Detail != shown);
			var profile = (MyScreenPage2)TestApp.Shown;
			var photos = Photos(1007);
			// The profile's order must match the server's, as the viewer opened later is checked
			// against it.
			TestApp.WaitFor(() => profile.ListPhotos.Items.Select(p => p.Id).SequenceEqual(photos.Select(p => (string)p["id"])));
			Render(profile.ListPhotos);
			TestApp.Run(() =>
			{
				// Steps to the last photo before opening it.
				while (profile.ListPhotos.IsHaveNext)
					profile.btnRight.BtnImpl.SendClicked();
				profile.ListPhotos.NotifyItemSelected2(profile.ListPhotos, EventArgs.Empty);
			});
			var viewer = Viewer(photos);
			TestApp.Run(() => TestApp.Find<ContentButton>(viewer.SlCommentsControls).BtnImpl.SendClicked());
			return TestApp.WaitForPage<PhotoCommentsTelerikScreenPage2>();
		}

		/// <summary>
		/// The viewer once it shows the given photos, with the carousel's renderer as on the phone.
		/// </summary>
		static PhotosScreenPage Viewer(JArray photos)
		{
			var viewer = TestApp.WaitForPage<PhotosScreenPage>();
			TestApp.WaitFor(() => viewer.ListPhotos.Items.Select(p => p.Id).SequenceEqual(photos.Select(p => (string)p["id"])));
			Render(viewer.ListPhotos);
			return viewer;
		}

		static PhotosListViewRenderer carousel;

		/// <summary>
		/// Gives the carousel a renderer as the phone does, once the page shows; the renderer of the
		/// carousel shown before goes, as on the phone.
		/// </summary>
		static void Render(PhotosListView list)
		{
			TestApp.Run(() =>
			{
				// The renderer of the previous carousel is detached before the field is replaced;
				// the field is static, so carousel.Control in a test is the carousel last passed
				// to Render, through Viewer.
				carousel?.SetElement(null);
				carousel = new PhotosListViewRenderer();
				carousel.SetElement(list);
			});
		}

		static Stream Jpeg() => new MemoryStream(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

		static JObject User() => JObject.Parse(TestApp.Call(cb => UserDAL.GetUserByIdAsync(cb, 1007, true)));

		static JArray Photos(int userId) => JArray.Parse(TestApp.Call(cb => PhotoDAL.GetUserPhotosAsync(cb, userId)));

		static string[] PhotoIds(int userId) => Photos(userId).Select(p => (string)p["id"]).ToArray();

		static JArray CommentsJson(string photoId) => JArray.Parse(TestApp.Call(cb => CommentDAL.GetCommentsAsync(cb, photoId, 0, 1000)));

		static string[] Comments(string photoId) => CommentsJson(photoId).Select(c => (string)c["Text"]).ToArray();

		/// <summary>
		/// Deletes the comments that the tests wrote on the photo, all starting "Комментарий ".
		/// </summary>
		static void DeleteComments(string photoId)
		{
			// Only texts starting "Комментарий " are deleted, so the server keeps other comments,
			// such as those of Гульназ.
			foreach (var comment in CommentsJson(photoId).Where(c => ((string)c["Text"]).StartsWith("Комментарий ")))
				TestApp.Call(cb => CommentDAL.DeleteCommentAsync(cb, (string)comment["Id"]));
		}

		/// <summary>
		/// Gives the comment list its renderer as the phone does; returns the Android list.
		/// </summary>
		static RadListView RenderComments(PhotoCommentsTelerikScreenPage2 comments) => TestApp.Run(() =>
		{
			var renderer = new CommentListViewRenderer();
			renderer.SetElement(comments.ListComments);
			return renderer.Control;
		});

		/// <summary>
		/// Swipes the comment's row toward the start, as far as it goes, and answers "Да".
		/// </summary>
		static void SwipeAway(RadListView list, string text)
		{
			TestApp.Run(() =>
			{
				var rows = ((ListViewAdapter)list.GetAdapter()).Items.Cast<CommentWrapper>().ToList();
				// Single requires exactly one swipe behavior on the list; the offset of -400 goes
				// toward the start.
				list.Behaviors.OfType<SwipeExecuteBehavior>().Single().Swipe(rows.FindIndex(r => r.comment.MesText == text), -400);
			});
			var sheet = TestApp.Next<ActionSheetArguments>();
			Assert.Equal("Удалить комментарий?", sheet.Title);
			sheet.SetResult("Да");
		}

		/// <summary>
		/// Runs the action as on a phone that has lost its connection: the app's requests go to a
		/// port that drops them, until one whose request line holds the given text was dropped.
		/// </summary>
		static void Unreachable(Action action, string request)
		{
			// Port 0 lets the system pick a free port. The listener accepts connections but never
			// answers, and each client is disposed after its first line is read, so every request
			// the app sends in the meantime fails.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Environment.SetEnvironmentVariable("TORTEZA_SERVER", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
			try
			{
				action();
				// One deadline of fifteen seconds covers all the accepted connections, not each of
				// them; requests that don't match are dropped and the wait goes on.
				var until = DateTime.Now.AddSeconds(15);
				while (true)
				{
					var accept = listener.AcceptTcpClientAsync();
					// Task.Wait throws on a negative timeout, so the deadline is checked first;
					// once it has passed, the assert fails with the awaited text instead of an
					// exception.
					Assert.True(DateTime.Now < until && accept.Wait(until - DateTime.Now), "no request " + request);
					using (var client = accept.Result)
						if (new StreamReader(client.GetStream()).ReadLine()?.Contains(request) == true)
							break;
				}
			}
			finally
			{
				// Restored in finally, so a failed assert does not leave the following tests
				// pointed at a closed port.
				listener.Stop();
				Environment.SetEnvironmentVariable("TORTEZA_SERVER", TestApp.Server);
			}
		}

		/// <summary>
		/// Types the comment and taps the send button.
		/// </summary>
		static void Post(PhotoCommentsTelerikScreenPage2 comments, string text) => TestApp.Run(() =>
		{
			comments.FrameInputMessage.Text = text;
			comments.CbtnSendComment.BtnImpl.SendClicked();
		});
	}
}
