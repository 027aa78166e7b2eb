using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using TorteZa.DAL;
using TorteZa.Droid;
using TorteZa.ViewModels;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views;
using TorteZa.Views.CommonPages;
using TorteZa.Views.UserPages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// The app keeps static singletons, so every test runs in this one collection, in order.
	/// </summary>
	[CollectionDefinition("App", DisableParallelization = true)]
	public class AppCollection
	{
	}

	/// <summary>
	/// The app as a user has it: the server of stubs/Server in-process, and the app started through
	/// MainActivity on the stand-in, as the example does, with its documents folder in a new home.
	/// </summary>
	public static class TestApp
	{
		static FormsPlatform main;

		/// <summary>
		/// The address of the in-process server.
		/// </summary>
		public static string Server { get; private set; }

		public static FormsPlatform Start()
		{
			if (main == null)
			{
				var home = Path.Combine(Path.GetTempPath(), "torteza-test-" + Guid.NewGuid());
				Directory.CreateDirectory(Path.Combine(home, "Documents"));
				Environment.SetEnvironmentVariable("HOME", home);
				Server = TorteZa.Server.Program.Start("http://127.0.0.1:0").Urls.First();
				Environment.SetEnvironmentVariable("TORTEZA_SERVER", Server);
				main = FormsPlatform.Main;
				MessagingCenter.Subscribe<Page, AlertArguments>(dialogs, Page.AlertSignalName, (page, alert) => dialogs.Add(alert));
				// The rate-the-app prompt comes once, on whatever page is shown at the time: it is
				// kept apart (RatePrompt), out of the other tests' way.
				MessagingCenter.Subscribe<Page, ActionSheetArguments>(dialogs, Page.ActionSheetSignalName, (page, sheet) =>
				{
					if (sheet.Title == AuditApp.Android.AndroidInterceptAudit.Instance.PromptTitle)
						RatePrompt = sheet;
					else
						dialogs.Add(sheet);
				});
				ActivityThread.Start<MainApplication, MainActivity>();
			}
			return main;
		}

		public static RootPage Root => RootPage.getPage();

		/// <summary>
		/// The page the user sees.
		/// </summary>
		public static Page Shown => Run(() => Root.Detail);

		/// <summary>
		/// Alerts and action sheets in the order the app showed them, until a test takes them.
		/// </summary>
		static readonly BlockingCollection<object> dialogs = new BlockingCollection<object>();

		public static T Run<T>(Func<T> f) => Start().Run(f);

		public static void Run(Action a) => Start().Run(a);

		/// <summary>
		/// Lets the app work until the condition holds; fails after the given seconds.
		/// </summary>
		public static void WaitFor(Func<bool> condition, int seconds = 15)
		{
			var until = DateTime.Now.AddSeconds(seconds);
			while (!Run(condition))
			{
				Assert.True(DateTime.Now < until, "timed out waiting");
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// The rate-the-app prompt, once the app has shown it.
		/// </summary>
		public static ActionSheetArguments RatePrompt { get; private set; }

		/// <summary>
		/// Waits until the condition, which asks the server, holds; fails after 15 seconds.
		/// </summary>
		public static void WaitForServer(Func<bool> condition)
		{
			var until = DateTime.Now.AddSeconds(15);
			while (!condition())
			{
				Assert.True(DateTime.Now < until, "timed out waiting for the server");
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Runs a DAL request and returns what its callback got.
		/// </summary>
		public static string Call(Action<Action<string>> request)
		{
			var reply = new System.Threading.Tasks.TaskCompletionSource<string>();
			request(s => reply.TrySetResult(s));
			Assert.True(reply.Task.Wait(TimeSpan.FromSeconds(15)), "no reply");
			return reply.Task.Result;
		}

		public static T WaitForPage<T>() where T : Page
		{
			WaitFor(() => Root.Detail is T);
			return (T)Shown;
		}

		/// <summary>
		/// The next dialog of type T the app shows; dialogs of the other type before it are dropped.
		/// </summary>
		public static T Next<T>(int seconds = 15) where T : class
		{
			var until = DateTime.Now.AddSeconds(seconds);
			while (true)
			{
				Assert.True(dialogs.TryTake(out var dialog, until - DateTime.Now), "no " + typeof(T).Name + " shown");
				if (dialog is T found)
					return found;
			}
		}

		/// <summary>
		/// True when the app shows no alert or action sheet within the given seconds.
		/// </summary>
		public static bool NoDialog(int seconds) => !dialogs.TryTake(out _, TimeSpan.FromSeconds(seconds));

		/// <summary>
		/// Forgets the alerts and action sheets shown so far.
		/// </summary>
		public static void ClearDialogs()
		{
			while (dialogs.TryTake(out _))
			{
			}
		}

		/// <summary>
		/// The first element of type T under the given one (itself included) that matches.
		/// </summary>
		public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
		{
			if (root is T found && (match == null || match(found)))
				return found;
			var children = ((IElementController)root).LogicalChildren.AsEnumerable();
			if (root is Layout<View> layout)
				children = children.Concat(layout.Children);
			foreach (var child in children)
			{
				var inner = Find(child, match);
				if (inner != null)
					return inner;
			}
			return null;
		}

		/// <summary>
		/// Taps the menu row with the given title, as the user does after opening the menu.
		/// </summary>
		public static void OpenFromMenu(string title)
		{
			Run(() =>
			{
				var row = Find<TorteZa.Views._Shared.TLMenuItem>(Root.Master, item => Find<Label>(item, label => label.Text == title) != null);
				Assert.True(row != null, "no menu row " + title);
				row.BtnImpl.SendClicked();
			});
		}

		/// <summary>
		/// Signs the user in as the login page lets one: back to it when someone is signed in,
		/// e-mail and password typed, "Войти" tapped; returns the page the app lands on.
		/// </summary>
		public static MyScreenPage2 SignIn(string email, string password)
		{
			Start();
			ClearDialogs();
			Run(() =>
			{
				if (!(Root.Detail is LoginPage))
				{
					UserDAL.ClearLoginTicket();
					BaseViewModel.Navigation.NavigateTo(LoginViewModel.getScreen());
				}
			});
			var login = WaitForPage<LoginPage>();
			Run(() =>
			{
				((Entry)login.FrameUsername.Content).Text = email;
				((Entry)login.FramePassword.Content).Text = password;
				login.CbtnEnter.BtnImpl.SendClicked();
			});
			return WaitForPage<MyScreenPage2>();
		}
	}
}
