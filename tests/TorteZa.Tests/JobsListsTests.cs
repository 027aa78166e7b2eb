using System;
using System.Linq;
using Com.Telerik.Widget.List;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using TorteZa.DAL;
using TorteZa.Droid.CustomRenderer;
using TorteZa.ViewModels;
using TorteZa.Views.CommonPages;
using TorteZa.Views.UserListPages;
using TorteZa.Views.UserPages;
using TorteZa.Views._ListViews;
using Xamarin.Forms;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// J8, J9, J24-J28 and the location report: the lists of people, as Мария (1003, Москва),
	/// Диляра (1009, Казань, no photo, no position) and Алия (1001, Казань, with favourites, viewed
	/// and visitors). Nobody here opens Диляра's profile, so she has no visitors.
	/// </summary>
	[Collection("App")]
	public class JobsListsTests
	{
		[Fact]
		public void OnlineListAndStripOpenProfilesAndTheButtonsOpenSearchAndWantHere()
		{
			TestApp.SignIn("maria@example.com", "maria123");
			var page = OpenOnline();
			var grid = Grid(page);
			var strip = TestApp.Run(() => (ActiveSearchListView)page.ScrollUpperPics);
			TestApp.WaitFor(() => grid.Items.Any() && strip.Items.Any());
			Assert.DoesNotContain(TestApp.Run(() => grid.Items.ToList()), u => u.Id == 1003);
			Assert.All(TestApp.Run(() => grid.Items.ToList()), u => Assert.True(u.IsOnline));
			var last = TestApp.Run(() => grid.Items.Last());
			Tap(() => grid.NotifyItemSelected(last), last.Name);

			// Each visit asks the server again; the strip is its list, each person once.
			var refreshed = false;
			strip.PropertyChanged += (sender, e) => refreshed |= e.PropertyName == "Items";
			page = OpenOnline();
			TestApp.WaitFor(() => refreshed);
			var server = JArray.Parse(TestApp.Call(cb => UserDAL.GetActiveSearchUsersAsync(cb))).Select(u => (int)u["Id"]).OrderBy(id => id);
			Assert.Equal(server, TestApp.Run(() => strip.Items.Select(u => u.Id).OrderBy(id => id).ToList()));
			var first = TestApp.Run(() => strip.Items.First());
			Tap(() => strip.NotifyItemSelected(first), first.Name);

			page = OpenOnline();
			TestApp.Run(() => page.CbtnLupaControl.BtnImpl.SendClicked());
			TestApp.WaitForPage<SearchScreenPage2>();

			page = OpenOnline();
			TestApp.Run(() => page.CbtnWantHereControl.BtnImpl.SendClicked());
			TestApp.WaitForPage<WantHereScreenPage2>();
		}

		[Fact]
		public void SearchFindsUsersByTheFiltersAndOpensOne()
		{
			TestApp.SignIn("maria@example.com", "maria123");
			var results = Search("Россия", "Москва", "Москва");
			TestApp.WaitFor(() => results.ScrollMainRegion2.Items.Any(u => u.Id == 1006));
			Assert.All(TestApp.Run(() => results.ScrollMainRegion2.Items.ToList()), u => Assert.True(u.Gender && u.CityId == 39828));
			Assert.False(TestApp.Run(() => results.LblErrorNotification.IsVisible));
			Tap(() => results.ScrollMainRegion2.NotifyItemSelected(results.ScrollMainRegion2.Items.First(u => u.Id == 1006)), "Андрей");
		}

		[Fact]
		public void SearchSaysWhenNobodyMatches()
		{
			TestApp.SignIn("maria@example.com", "maria123");
			var results = Search("Беларусь", "Минская область", "Любой город");
			TestApp.WaitFor(() => results.LblErrorNotification.IsVisible);
			Assert.Equal("Никого не удалось найти по заданым критериям поиска.", TestApp.Run(() => results.LblErrorNotification.Text));
			Assert.Empty(TestApp.Run(() => results.ScrollMainRegion2.Items.ToList()));

			// Россия picked and left without a search: the next visit shows Беларусь as searched;
			// Россия picked again offers its own regions, each once, the capital's first, and the
			// capital its cities, each once.
			TestApp.OpenFromMenu("Поиск");
			var page = TestApp.WaitForPage<SearchScreenPage2>();
			TestApp.Run(() => Pick(page.PickerCountryControl, "Россия"));
			OpenOnline();
			TestApp.OpenFromMenu("Поиск");
			TestApp.WaitForPage<SearchScreenPage2>();
			TestApp.Run(() =>
			{
				Assert.Equal("Беларусь", page.PickerCountryControl.SelectedItem);
				Pick(page.PickerCountryControl, "Россия");
				Assert.Equal(new[] { "Москва", "Московская область", "Башкортостан", "Санкт-Петербург", "Татарстан" }, page.PickerRegionControl.Items);
				Pick(page.PickerRegionControl, "Москва");
				Assert.Equal(new[] { "Любой город", "Москва", "Зеленоград" }, page.PickerCityControl.Items);
			});
		}

		[Fact]
		public void AViewedProfileIsInViewedAndItsViewerInVisitors()
		{
			TestApp.SignIn("dilyara@example.com", "dilyara123");
			var beautiful = OpenList("Самые красивые");
			TestApp.WaitFor(() => beautiful.ScrollMainRegion2.Items.Any(u => u.Id == 1003));
			Tap(() => beautiful.ScrollMainRegion2.NotifyItemSelected(beautiful.ScrollMainRegion2.Items.First(u => u.Id == 1003)), "Мария");

			var seen = OpenList("Просмотренные");
			TestApp.WaitFor(() => seen.ScrollMainRegion2.Items.FirstOrDefault()?.Id == 1003);
			Tap(() => seen.ScrollMainRegion2.NotifyItemSelected(seen.ScrollMainRegion2.Items.First()), "Мария");

			TestApp.SignIn("maria@example.com", "maria123");
			var visitors = OpenList("Посетители");
			TestApp.WaitFor(() => visitors.ScrollMainRegion2.Items.FirstOrDefault()?.Id == 1009);
			Assert.False(TestApp.Run(() => visitors.LblErrorNotification.IsVisible));
			// Not Диляра: she keeps no visitors.
			var other = TestApp.Run(() => visitors.ScrollMainRegion2.Items.Last());
			Assert.NotEqual(1009, other.Id);
			Tap(() => visitors.ScrollMainRegion2.NotifyItemSelected(other), other.Name);
		}

		[Fact]
		public void VisitorsSaysWhenNobodyVisited()
		{
			TestApp.SignIn("dilyara@example.com", "dilyara123");
			var visitors = OpenList("Посетители");
			TestApp.WaitFor(() => visitors.LblErrorNotification.IsVisible);
			Assert.StartsWith("Вашу страницу пока никто не посещал", TestApp.Run(() => visitors.LblErrorNotification.Text));
			Assert.Empty(TestApp.Run(() => visitors.ScrollMainRegion2.Items.ToList()));

			// Мария's stored sign-in has run out, so her visitors can't be had: that is not "nobody
			// visited". Signed in again, she opens them once more and scrolls, and there they are.
			TestApp.SignIn("maria@example.com", "maria123");
			UserDAL.ClearLoginTicket();
			visitors = OpenList("Посетители");
			TestApp.WaitFor(() => visitors.ScrollMainRegion2.Items.Any() && !visitors.LblErrorNotification.IsVisible);
			TestApp.SignIn("maria@example.com", "maria123");
			visitors = OpenList("Посетители");
			TestApp.WaitFor(() => visitors.ScrollMainRegion2.Items.Any());
			ScrollForMore(visitors.ScrollMainRegion2);
			Assert.Contains(TestApp.Run(() => visitors.ScrollMainRegion2.Items.ToList()), u => u.Id == 1001);
		}

		/// <summary>
		/// Диляра's phone reports where it is once she signs in; Мария, 7.8 km away, sees her
		/// among the people nearby with that range.
		/// </summary>
		[Fact]
		public void PeopleNearbyShowTheRangeFromThePositionTheirPhonesReported()
		{
			try
			{
				CrossGeolocator.DeviceLocation = (55.75, 49.2);
				TestApp.SignIn("dilyara@example.com", "dilyara123");
				CrossGeolocator.DeviceLocation = (55.7961, 49.1064);
				TestApp.SignIn("maria@example.com", "maria123");
				var near = OpenList("Люди рядом");
				TestApp.WaitFor(() => near.ScrollMainRegion2.Items.Any(u => u.Id == 1009));
				var users = TestApp.Run(() => near.ScrollMainRegion2.Items.ToList());
				Assert.True(TestApp.Run(() => near.ScrollMainRegion2.ShowRange));
				Assert.InRange(users.Single(u => u.Id == 1009).Range, 7600, 8000);
				Assert.Equal(users.Select(u => u.Range).OrderBy(r => r), users.Select(u => u.Range));
				var other = users.Last(u => u.Id != 1009);
				Tap(() => near.ScrollMainRegion2.NotifyItemSelected(other), other.Name);
			}
			finally
			{
				CrossGeolocator.DeviceLocation = (55.7961, 49.1064);
			}
		}

		[Fact]
		public void PeopleNearbySayWhenThePhoneHasNoPosition()
		{
			try
			{
				CrossGeolocator.DeviceLocation = null;
				TestApp.SignIn("dilyara@example.com", "dilyara123");
				var near = OpenList("Люди рядом");
				TestApp.WaitFor(() => near.LblErrorNotification.IsVisible);
				Assert.StartsWith("Не удалось получить данные геолокации.", TestApp.Run(() => near.LblErrorNotification.Text));
			}
			finally
			{
				CrossGeolocator.DeviceLocation = (55.7961, 49.1064);
			}
		}

		[Fact]
		public void MostBeautifulShowsGirlsAndGuysWithPhotosInTurn()
		{
			TestApp.SignIn("maria@example.com", "maria123");
			var page = OpenList("Самые красивые");
			TestApp.WaitFor(() => page.ScrollMainRegion2.Items.Count() >= 4);
			var users = TestApp.Run(() => page.ScrollMainRegion2.Items.ToList());
			Assert.Equal(new[] { false, false, true, true }, users.Take(4).Select(u => u.Gender));
			Assert.All(users, u => Assert.True(u.PhotoCount > 0));
			Tap(() => page.ScrollMainRegion2.NotifyItemSelected(users[2]), users[2].Name);
		}

		[Fact]
		public void MostPopularShowsGirlsAndGuysInTurn()
		{
			TestApp.SignIn("maria@example.com", "maria123");
			var page = OpenList("Самые популярные");
			TestApp.WaitFor(() => page.ScrollMainRegion2.Items.Count() >= 4);
			var users = TestApp.Run(() => page.ScrollMainRegion2.Items.ToList());
			Assert.Equal(new[] { false, false, true, true }, users.Take(4).Select(u => u.Gender));
			Tap(() => page.ScrollMainRegion2.NotifyItemSelected(users[3]), users[3].Name);
		}

		/// <summary>
		/// The stored sign-in runs out while a list is shown, so the next page the user scrolls for
		/// fails: the users shown stay, in every list that pages. Мария's online list has Алия in it.
		/// </summary>
		[Fact]
		public void AFailedLaterPageKeepsTheUsersShown()
		{
			foreach (var (user, open) in new (string, Func<PersonGridListView>)[]
			{
				("aliya", () => OpenList("Избранные").ScrollMainRegion2),
				("aliya", () => OpenList("Просмотренные").ScrollMainRegion2),
				("aliya", () => OpenList("Посетители").ScrollMainRegion2),
				("aliya", () => OpenList("Люди рядом").ScrollMainRegion2),
				("aliya", () => OpenList("Самые красивые").ScrollMainRegion2),
				("aliya", () => OpenList("Самые популярные").ScrollMainRegion2),
				("aliya", () => Search("Россия", "Москва", "Москва").ScrollMainRegion2),
				("maria", () => Grid(OpenOnline())),
			})
			{
				TestApp.SignIn(user + "@example.com", user + "123");
				var grid = open();
				TestApp.WaitFor(() => grid.Items.Any());
				UserDAL.ClearLoginTicket();
				ScrollForMore(grid);
				Assert.NotEmpty(TestApp.Run(() => grid.Items.ToList()));
				Assert.DoesNotContain(TestApp.Run(() => grid.Items.ToList()), u => u.Id == 0);
			}
		}

		/// <summary>
		/// A list left and opened again shows the users it had; scrolled for more, it shows each
		/// of them once. Мария's online list has Алия in it.
		/// </summary>
		[Fact]
		public void AReopenedListScrolledForMoreShowsEachUserOnce()
		{
			void Reopen(Func<PersonGridListView> open)
			{
				var grid = open();
				TestApp.WaitFor(() => grid.Items.Any());
				TestApp.OpenFromMenu("Поиск");
				TestApp.WaitForPage<SearchScreenPage2>();
				grid = open();
				TestApp.WaitFor(() => grid.Items.Any());
				ScrollForMore(grid);
				var ids = TestApp.Run(() => grid.Items.Select(u => u.Id).ToList());
				Assert.Equal(ids.Distinct(), ids);
			}

			TestApp.SignIn("aliya@example.com", "aliya123");
			foreach (var title in new[] { "Просмотренные", "Посетители", "Люди рядом", "Самые популярные" })
				Reopen(() => OpenList(title).ScrollMainRegion2);
			TestApp.SignIn("maria@example.com", "maria123");
			Reopen(() => Grid(OpenOnline()));
		}

		/// <summary>
		/// The most beautiful and the most popular show every girl and guy of the server's first
		/// page, however many of each there are. Диляра uses the phone before, so Мария's lists are
		/// fetched anew.
		/// </summary>
		[Fact]
		public void TheTopListsShowEveryGirlAndGuyRanked()
		{
			TestApp.SignIn("dilyara@example.com", "dilyara123");
			OpenList("Самые популярные");
			TestApp.SignIn("maria@example.com", "maria123");
			foreach (var (title, top) in new (string, Action<Action<string>>)[]
			{
				("Самые красивые", cb => UserDAL.GetBeautyUsersAsync(cb, false, false, 0)),
				("Самые популярные", cb => UserDAL.GetPopularUsersAsync(cb, false, false, 0)),
			})
			{
				var grid = OpenList(title).ScrollMainRegion2;
				var ranked = JObject.Parse(TestApp.Call(top));
				var ids = ranked["Girls"].Concat(ranked["Guys"]).Select(u => (int)u["Id"]).OrderBy(id => id).ToList();
				TestApp.WaitFor(() => grid.Items.Count() >= ids.Count);
				Assert.Equal(ids, TestApp.Run(() => grid.Items.Select(u => u.Id).OrderBy(id => id).ToList()));
			}
		}

		/// <summary>
		/// On the prime meridian the phone's longitude reads as zero: people nearby are shown, but
		/// no further page is asked for, and scrolling for one ends without leaving the list loading.
		/// </summary>
		[Fact]
		public void PeopleNearbyOnThePrimeMeridianEndTheScrollForMore()
		{
			try
			{
				CrossGeolocator.DeviceLocation = (51.4779, 0);
				TestApp.SignIn("aliya@example.com", "aliya123");
				var near = OpenList("Люди рядом");
				TestApp.WaitFor(() => near.ScrollMainRegion2.Items.Any());
				ScrollForMore(near.ScrollMainRegion2);
			}
			finally
			{
				CrossGeolocator.DeviceLocation = (55.7961, 49.1064);
			}
		}

		static OnlineTelerikScreenPage2 OpenOnline()
		{
			TestApp.OpenFromMenu("Онлайн");
			return TestApp.WaitForPage<OnlineTelerikScreenPage2>();
		}

		/// <summary>
		/// Opens a list from the menu; the lists share SearchResultScreenPage2, one page per title.
		/// </summary>
		static SearchResultScreenPage2 OpenList(string title)
		{
			TestApp.OpenFromMenu(title);
			return OpenedList(title);
		}

		/// <summary>
		/// Men from 18 to 60 in the given place, online or not, with or without a photo: "Найти".
		/// </summary>
		static SearchResultScreenPage2 Search(string country, string region, string city)
		{
			TestApp.OpenFromMenu("Поиск");
			var page = TestApp.WaitForPage<SearchScreenPage2>();
			TestApp.Run(() =>
			{
				page.CbtnMaleControl.BtnImpl.SendClicked();
				page.EntryAgeFromControl.Text = "18";
				page.EntryAgeToControl.Text = "60";
				Pick(page.PickerCountryControl, country);
				Pick(page.PickerRegionControl, region);
				Pick(page.PickerCityControl, city);
				page.SwitchOnlineControl.IsToggled = false;
				page.SwitchPhotoControl.IsToggled = false;
				page.CbtnSearchControl.BtnImpl.SendClicked();
			});
			return OpenedList("Поиск");
		}

		/// <summary>
		/// Waits until the list page with the given title is shown.
		/// </summary>
		static SearchResultScreenPage2 OpenedList(string title)
		{
			TestApp.WaitFor(() => TestApp.Root.Detail is SearchResultScreenPage2 page && ((BaseViewModel)page.BindingContext).Title == title);
			return (SearchResultScreenPage2)TestApp.Shown;
		}

		static PersonGridListView Grid(OnlineTelerikScreenPage2 page) => TestApp.Run(() => TestApp.Find<PersonGridListView>(page));

		static PersonGridListViewRenderer gridRenderer;

		/// <summary>
		/// Scrolls the grid of users to its end: the grid gets a renderer as the phone gives it (the
		/// one given before goes), whose load on demand asks the list for more; waits until the
		/// list has the answer and the grid shows it.
		/// </summary>
		static void ScrollForMore(PersonGridListView grid)
		{
			var list = TestApp.Run(() =>
			{
				gridRenderer?.SetElement(null);
				gridRenderer = new PersonGridListViewRenderer();
				gridRenderer.SetElement(grid);
				return gridRenderer.Control;
			});
			var vm = TestApp.Run(() => grid.BindingContext);
			TestApp.Run(() => ((LoadOnDemandBehavior)list.Behaviors.Single()).StartLoad());
			TestApp.WaitFor(() => !(bool)Of(vm, "IsLoading") && grid.Items == Of(vm, "LoadedUsers"));
		}

		static object Of(object vm, string property) => vm.GetType().GetProperty(property).GetValue(vm);

		static void Pick(Picker picker, string item)
		{
			Assert.Contains(item, picker.Items);
			picker.SelectedIndex = picker.Items.IndexOf(item);
		}

		/// <summary>
		/// Taps a person in a list and waits for the profile showing the name.
		/// </summary>
		static void Tap(Action tap, string name)
		{
			TestApp.Run(tap);
			var person = TestApp.WaitForPage<PersonScreenPage2>();
			TestApp.WaitFor(() => person.LblTitleName.Text?.StartsWith(name) == true);
		}
	}
}
