using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using SQLite;
using TorteZa.Data;
using TorteZa.Droid.CustomRenderer;
using TorteZa.Interfaces;
using TorteZa.Models;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._ListViews;
using Xamarin.Forms;
using Xamarin.InAppBilling;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// The Android head on the stand-in host: the start, the platform services and the renderers.
	/// </summary>
	[Collection("App")]
	public class AndroidTests
	{
		[Fact]
		public void StartShowsTheLoginPageAndTheChatsForAUserInTheCache()
		{
			TestApp.Start();
			var home = Path.Combine(Path.GetTempPath(), "torteza-start-" + Guid.NewGuid());
			Directory.CreateDirectory(Path.Combine(home, "Documents"));
			Assert.Contains("First page: LoginPage", RunExample(home));

			// What a sign-in leaves in the local cache.
			var login = JObject.Parse(new HttpClient().PostAsync(TestApp.Server + "/restuser/login", new FormUrlEncodedContent(new[]
			{
				new System.Collections.Generic.KeyValuePair<string, string>("email", "aliya@example.com"),
				new System.Collections.Generic.KeyValuePair<string, string>("password", "aliya123")
			})).Result.Content.ReadAsStringAsync().Result);
			using (var db = new SQLiteConnection(Path.Combine(home, "Documents", "torteza.db")))
			{
				db.InsertOrReplace(new DBCacheItem("cik-ticket", (string)login["ticket"], "dct", 200000, false));
				db.InsertOrReplace(new DBCacheItem("cik-userid", (string)login["user"]["Id"], "dct", 200000, false));
				db.InsertOrReplace(new DBCacheItem("cik-user1001", login["user"].ToString(), "uct", 60, false));
			}
			var shown = RunExample(home);
			Assert.Contains("First page: ChatsTelerikScreenPage2", shown);
			Assert.Contains("Signed in: Алия (id 1001)", shown);
		}

		[Fact]
		public void MarketSellsOnlyWhatATestPutsOnSaleAndAPurchaseIsReportedAsTopupCompleted()
		{
			TestApp.Start();
			var services = DependencyService.Get<IPlatformDependentServices>();
			Assert.NotEqual(0, services.topupLovePackage(20, 1001));

			TopupResult? completed = null;
			var subscriber = new object();
			MessagingCenter.Subscribe<MenuViewModel2, TopupResult>(subscriber, "TopupCompleted", (sender, result) => completed = result);
			InAppBillingHandler.ProductsOnSale.Add("love20");
			try
			{
				Assert.Equal(0, services.topupLovePackage(20, 1001));
				TestApp.WaitFor(() => completed != null);
			}
			finally
			{
				InAppBillingHandler.ProductsOnSale.Clear();
				MessagingCenter.Unsubscribe<MenuViewModel2, TopupResult>(subscriber, "TopupCompleted");
			}
			Assert.Equal("love20", completed?.ProductId);
			Assert.Equal("1001", completed?.Payload);
			services.markAllUnconsumedAsConsumed();
		}

		[Fact]
		public void TapOnAPersonTileReachesThePersonGrid()
		{
			var main = TestApp.Start();
			var user = new UserV1(JObject.Parse("{\"Id\":1002,\"Name\":\"Ильдар\",\"LastVisitDate\":\"13.12.2026 10:00:00\",\"Age\":30,\"PhotoCount\":0,\"AccountStatus\":1,\"Gender\":1,\"Location\":\"347_3073_37774\"}"));
			var grid = new PersonGridListView { Items = new[] { user }, DisplayWidth = 411, DisplayHeight = 731, SquareWidthMiddle = 137, SquareHeightMiddle = 182 };
			object tapped = null;
			grid.ItemSelected += (sender, e) => tapped = e.SelectedItem;
			var renderer = new PersonGridListViewRenderer();
			main.Run(() =>
			{
				renderer.SetElement(grid);
				renderer.Control.PerformItemClick(0);
			});
			Assert.Same(user, tapped);
		}

		/// <summary>
		/// Starts the example as the README does, in a home of its own, and returns what it printed.
		/// </summary>
		static string RunExample(string home)
		{
			var root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "TorteZa.sln")))
				root = Path.GetDirectoryName(root);
			var start = new ProcessStartInfo("dotnet", "run --no-build --project \"" + Path.Combine(root, "example") + "\"")
			{
				RedirectStandardOutput = true,
				UseShellExecute = false
			};
			start.Environment["HOME"] = home;
			start.Environment["TORTEZA_SERVER"] = TestApp.Server;
			using var process = Process.Start(start);
			var output = process.StandardOutput.ReadToEndAsync();
			Assert.True(process.WaitForExit(60000), "the example did not end");
			return output.Result;
		}
	}
}
