/*
 * Drives the account screens the way a user would: filling fields and tapping buttons inside
 * TestApp.Run, then waiting for the page, alert or toast that follows. Every fact first signs in
 * as user 1001. SignOut, OpenRegistration, Send and Toast reach the login and registration pages
 * from there. Alerts are taken with TestApp.Next and answered through SetResult. Toasts are read
 * from ToastNotification.Last, which Send clears first so that Toast waits for a new one.
 */
using System;
using Plugin.Toasts;
using TorteZa.DAL;
using TorteZa.Global.Location;
using TorteZa.ViewModels.CommonPages;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views._Shared;
using TorteZa.Views.CommonPages;
using TorteZa.Views.UserPages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// J1-J4: signing in, the forgotten password, registration and signing out, as Алия (1001).
	/// </summary>
	[Collection("App")]
	public class JobsAccountTests
	{
		const string Email = "aliya@example.com";
		const string Password = "aliya123";

		[Fact]
		public void SignInLandsOnTheOwnProfileWithTheMenuFilled()
		{
			// SignIn returns the page shown after the login, and its binding context holds the
			// signed-in user.
			var page = TestApp.SignIn(Email, Password);
			var user = TestApp.Run(() => ((MyScreenViewModel)page.BindingContext).User);
			Assert.Equal(1001, user.Id);
			Assert.Equal("Алия", user.Name);

			var menu = MenuViewModel2.getMenu();
			// The menu fills asynchronously, so the test waits until the master is MenuPage2 and
			// Me is user 1001.
			TestApp.WaitFor(() => TestApp.Root.Master is MenuPage2 && menu.Me != null && (int)menu.Me["Id"] == 1001);
			// The name and the age are joined by a comma and a space.
			Assert.Equal("Алия, " + user.Age, TestApp.Run(() => menu.NameWithAge));
			// The balance is a whole number followed by " tl".
			Assert.Matches(@"^\d+ tl$", TestApp.Run(() => menu.LoveBalance));
		}

		[Fact]
		public void SignInNeedsBothFieldsAndRejectsAWrongPassword()
		{
			TestApp.SignIn(Email, Password);
			var login = SignOut();
			var enter = TestApp.Run(() => login.CbtnEnter.BtnImpl);
			// With either field empty, the enter command stays disabled.
			Type(login, "", "aliya123");
			Assert.False(TestApp.Run(() => enter.Command.CanExecute(null)));
			Type(login, Email, "");
			Assert.False(TestApp.Run(() => enter.Command.CanExecute(null)));

			Type(login, Email, "wrong");
			Assert.True(TestApp.Run(() => enter.Command.CanExecute(null)));
			TestApp.Run(() => enter.SendClicked());
			// The wrong password brings an alert, and the login page stays shown.
			Assert.Equal("Неверные логин или пароль", TestApp.Next<AlertArguments>().Message);
			Assert.IsType<LoginPage>(TestApp.Shown);
		}

		[Fact]
		public void ForgottenPasswordOpensTheRemindPasswordAddress()
		{
			TestApp.SignIn(Email, Password);
			var login = SignOut();
			// OpenedUri is cleared so that the wait below sees only the address opened by this
			// tap.
			FormsPlatform.OpenedUri = null;
			TestApp.Run(() => login.CbtnForgottenPassword.BtnImpl.SendClicked());
			TestApp.WaitFor(() => FormsPlatform.OpenedUri != null);
			Assert.Equal("https://www.dating-portal.example/Profile/RemindPassword", FormsPlatform.OpenedUri.ToString());
		}

		[Fact]
		public void RegistrationLandsOnDating()
		{
			TestApp.SignIn(Email, Password);
			var page = OpenRegistration();
			// A fresh GUID address keeps repeated runs from hitting an email that is already
			// registered.
			var email = Guid.NewGuid().ToString("N") + "@example.com";
			TestApp.Run(() =>
			{
				Entry(page, "Как к Вам обращаться?").Text = "Зарина";
				Entry(page, "Укажите Ваш электронный ящик").Text = email;
				Entry(page, "Придумайте надежный пароль").Text = "zarina123";
				// The birth date is set here, so the date check passes.
				TestApp.Find<MyDatePicker>(page).Date = new DateTime(1995, 5, 5);
				// Typing the first letters asks for matching cities.
				TestApp.Find<MyAutocomplete>(page).Text = "Каз";
			});
			// The city list comes 3 s after the page appears; the user picks Казань from it.
			TestApp.WaitFor(() => TestApp.Find<ListView>(TestApp.Find<MyAutocomplete>(page)).IsVisible);
			TestApp.Run(() =>
			{
				TestApp.Find<ListView>(TestApp.Find<MyAutocomplete>(page)).SelectedItem = "Казань";
				// Picking the gender sends the form; index 1 ends up as Gender 2 in the new
				// profile.
				TestApp.Find<MyPicker>(page).SelectedIndex = 1;
			});

			var dating = TestApp.WaitForPage<RecomendationScreenPage2>();
			Assert.IsType<RecomendationScreenViewModel>(TestApp.Run(() => dating.BindingContext));
			// Registration signs the new user in, so the current id is no longer 1001.
			Assert.NotEqual(1001, UserDAL.CurrentUserId);
			TestApp.WaitFor(() => MenuViewModel2.getMenu().Me != null && (string)MenuViewModel2.getMenu().Me["Name"] == "Зарина");
			var me = MenuViewModel2.getMenu().Me;
			Assert.Equal(2, (int)me["Gender"]);
			// Location ends with "_" followed by the id that City maps Казань to.
			Assert.EndsWith("_" + City.NameToIdDictionary["Казань"], (string)me["Location"]);
		}

		[Fact]
		public void RegistrationChecksEachFieldAndTheBirthDate()
		{
			TestApp.SignIn(Email, Password);
			var page = OpenRegistration();
			// The checks run in order: city, password, name, gender, email, birth date. Each later
			// Send fixes one more field so that the next message shows. "Каз" is not a listed
			// city, so that check fails first.
			Send(page, "Каз", "", "", "");
			Assert.Equal("Необходимо выбрать город из списка.", Toast());
			// "12" is two characters, below the minimum of 3; "123" passes.
			Send(page, "Казань", "12", "", "");
			Assert.Equal("Укажите пароль. Минимум 3 символа.", Toast());
			Send(page, "Казань", "123", "", "");
			Assert.Equal("Укажите Ваше имя.", Toast());
			Send(page, "Казань", "123", "Зарина", "");
			Assert.Equal("Укажите Ваш пол.", Toast());
			// Choosing the gender sends the form.
			Send(page, "Казань", "123", "Зарина", "zarina@", gender: 1);
			Assert.Equal("Укажите корректный email.", Toast());
			// A top-level domain of four letters is a correct email.
			Send(page, "Казань", "123", "Зарина", "zarina@example.info");
			// No birth date was picked on this page, so that check fails last and the page stays.
			Assert.Equal("Выберите дату рождения", Toast());
			Assert.IsType<RegistrationPage>(TestApp.Shown);
		}

		[Fact]
		public void RegistrationWithATakenEmailShowsTheServersAnswer()
		{
			TestApp.SignIn(Email, Password);
			var page = OpenRegistration();
			// With the date set, every local check passes and only the server can refuse.
			TestApp.Run(() => TestApp.Find<MyDatePicker>(page).Date = new DateTime(1995, 5, 5));
			Send(page, "Казань", "123", "Алия", Email, gender: 1);
			Assert.Equal("Пользователь с таким email уже существует", Toast());
			Assert.IsType<RegistrationPage>(TestApp.Shown);
		}

		[Fact]
		public void SignOutAsksThenShowsTheLoginPageWithoutTicket()
		{
			TestApp.SignIn(Email, Password);
			SignOut();
			// After signing out no login ticket is left.
			Assert.Null(TestApp.Run(() => UserDAL.GetLoginTicket()));
		}

		/// <summary>
		/// Taps the exit icon of the menu and answers "Да"; returns the login page.
		/// </summary>
		static LoginPage SignOut()
		{
			// Alerts left over from earlier steps are cleared, so Next returns the sign-out
			// question.
			TestApp.ClearDialogs();
			// The exit button is found by its image's AutomationId.
			TestApp.Run(() => TestApp.Find<ContentButton>(TestApp.Root.Master, b => b.Content is Image image && image.AutomationId == "exit.png").BtnImpl.SendClicked());
			var question = TestApp.Next<AlertArguments>();
			Assert.Equal("Вы действительно хотите выйти?", question.Title);
			Assert.Equal("Да", question.Accept);
			// SetResult(true) accepts the question, as tapping "Да" would.
			question.SetResult(true);
			return TestApp.WaitForPage<LoginPage>();
		}

		static void Type(LoginPage login, string email, string password)
		{
			TestApp.Run(() =>
			{
				((Entry)login.FrameUsername.Content).Text = email;
				((Entry)login.FramePassword.Content).Text = password;
			});
		}

		/// <summary>
		/// Signs out and taps "Зарегистрироваться" on the login page.
		/// </summary>
		static RegistrationPage OpenRegistration()
		{
			var login = SignOut();
			TestApp.Run(() => login.CbtnRegistration.BtnImpl.SendClicked());
			return TestApp.WaitForPage<RegistrationPage>();
		}

		/// <summary>
		/// Fields are found by their placeholder text.
		/// </summary>
		static MyEntry2 Entry(Page page, string placeholder) => TestApp.Find<MyEntry2>(page, e => e.Placeholder == placeholder);

		/// <summary>
		/// Fills the form and sends it: by choosing the gender when one is given, else with "Отправить".
		/// </summary>
		static void Send(RegistrationPage page, string city, string password, string name, string email, int gender = -1)
		{
			// Clearing the last toast makes Toast wait for the one this send produces.
			ToastNotification.Last = null;
			TestApp.Run(() =>
			{
				TestApp.Find<MyAutocomplete>(page).Text = city;
				Entry(page, "Придумайте надежный пароль").Text = password;
				Entry(page, "Как к Вам обращаться?").Text = name;
				Entry(page, "Укажите Ваш электронный ящик").Text = email;
				if (gender >= 0)
					TestApp.Find<MyPicker>(page).SelectedIndex = gender;
				else
					page.CbtnEnter.BtnImpl.SendClicked();
			});
		}

		/// <summary>
		/// The text of the next toast, titled "Ошибка при регистрации".
		/// </summary>
		static string Toast()
		{
			// Toasts appear asynchronously, so this waits until one has been recorded.
			TestApp.WaitFor(() => ToastNotification.Last != null);
			Assert.Equal("Ошибка при регистрации", ToastNotification.Last.Title);
			return ToastNotification.Last.Description;
		}
	}
}
