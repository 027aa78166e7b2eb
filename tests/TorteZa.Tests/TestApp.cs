using System;
using System.IO;
using SQLite;
using Xamarin.Forms;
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
	/// What the platform does before the shared code runs: the Forms platform, the local
	/// database and the screen metrics of the stand-in phone.
	/// </summary>
	public static class TestApp
	{
		static FormsPlatform platform;

		public static FormsPlatform Start()
		{
			if (platform == null)
			{
				// No test talks to any host but this machine: a closed local port until a
				// test points the app elsewhere.
				Environment.SetEnvironmentVariable("TORTEZA_SERVER", "http://127.0.0.1:9");
				platform = FormsPlatform.Init();
				App.SetDatabaseConnection(new SQLiteConnection(Path.Combine(Path.GetTempPath(), "torteza-test-" + Guid.NewGuid() + ".db"), true));
				AppHelper.Density = 2.625;
				AppHelper.ScreenSize = new Size(411, 731);
				AppHelper.ScreenSizePixels = new Size(1080, 1920);
				AppHelper.FontX = Math.Sqrt(411 / 360.0);
			}
			return platform;
		}
	}
}
