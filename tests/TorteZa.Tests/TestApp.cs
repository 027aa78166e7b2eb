using System;
using System.IO;
using System.Linq;
using Android.App;
using TorteZa.Droid;
using TorteZa.Views;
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
				ActivityThread.Start<MainApplication, MainActivity>();
				main = FormsPlatform.Init();
			}
			return main;
		}

		public static RootPage Root => RootPage.getPage();
	}
}
