/*
 * Exercises the app's Android side through xUnit facts in the shared "App" collection, so they run
 * one after another against the one app that TestApp.Start brings up. Each fact drives a platform
 * service, a renderer or the separate example program. It then checks what reaches the Forms side:
 * the first page, MessagingCenter messages, events and the rows of a native list adapter. Renderer
 * work runs inside TestApp.Run or main.Run, so views are made and touched on the app's thread.
 * Static settings a fact changes, such as products on sale or the keyboard height, are reset in
 * finally blocks so later facts in the collection start from the same state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Android.App;
using Android.Views;
using Com.Telerik.Widget.List;
using SQLite;
using TorteZa.Data;
using TorteZa.Droid;
using TorteZa.Droid.CustomRenderer;
using TorteZa.Interfaces;
using TorteZa.Models;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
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
			// A new GUID gives each run a home of its own, so no cache database from an earlier
			// run can sign the example in.
			var home = Path.Combine(Path.GetTempPath(), "torteza-start-" + Guid.NewGuid());
			Directory.CreateDirectory(Path.Combine(home, "Documents"));
			// With an empty Documents folder there is no torteza.db, so the example starts signed
			// out.
			Assert.Contains("First page: LoginPage", RunExample(home));

			// What a sign-in leaves in the local cache.
			var login = JObject.Parse(new HttpClient().PostAsync(TestApp.Server + "/restuser/login", new FormUrlEncodedContent(new[]
			{
				new System.Collections.Generic.KeyValuePair<string, string>("email", "aliya@example.com"),
				new System.Collections.Generic.KeyValuePair<string, string>("password", "aliya123")
			})).Result.Content.ReadAsStringAsync().Result);
			// This is the database file the example opens under HOME/Documents, so rows written
			// here decide how its next run starts.
			using (var db = new SQLiteConnection(Path.Combine(home, "Documents", "torteza.db")))
			{
				// The ticket and user id go in as 'dct' rows with a lifetime of 200000, and the
				// profile goes in as a 'uct' row with 60. A lifetime of 0 would make the ticket
				// count as expired, as ExpiredTicketCountsAsSignedOut shows.
				db.InsertOrReplace(new DBCacheItem("cik-ticket", (string)login["ticket"], "dct", 200000, false));
				db.InsertOrReplace(new DBCacheItem("cik-userid", (string)login["user"]["Id"], "dct", 200000, false));
				// The profile key is 'cik-user' followed by the same id stored under cik-userid,
				// and the login reply's whole user object is stored as JSON.
				db.InsertOrReplace(new DBCacheItem("cik-user1001", login["user"].ToString(), "uct", 60, false));
			}
			// The second run uses the same home, so it finds the cached ticket and profile and
			// goes straight to the chats.
			var shown = RunExample(home);
			Assert.Contains("First page: ChatsTelerikScreenPage2", shown);
			Assert.Contains("Signed in: Алия (id 1001)", shown);
		}

		[Fact]
		public void MarketSellsOnlyWhatATestPutsOnSaleAndAPurchaseIsReportedAsTopupCompleted()
		{
			TestApp.Start();
			var services = DependencyService.Get<IPlatformDependentServices>();
			// Nothing is on sale yet, so asking for the 20 package returns non-zero and no
			// purchase starts.
			Assert.NotEqual(0, services.topupLovePackage(20, 1001));

			TopupResult? completed = null;
			var subscriber = new object();
			// The completion is sent with MenuViewModel2 as the sender type, so the subscription
			// must use that type and the message name 'TopupCompleted'.
			MessagingCenter.Subscribe<MenuViewModel2, TopupResult>(subscriber, "TopupCompleted", (sender, result) => completed = result);
			// 'love20' is the product id the completed purchase reports for the 20 package;
			// putting it on sale lets the purchase go through.
			InAppBillingHandler.ProductsOnSale.Add("love20");
			try
			{
				Assert.Equal(0, services.topupLovePackage(20, 1001));
				// The result comes back asynchronously, so the test waits until the handler has
				// set completed.
				TestApp.WaitFor(() => completed != null);
			}
			finally
			{
				// Cleanup happens in finally, so a failed assertion cannot leave the product on
				// sale or the subscriber attached for the next fact.
				InAppBillingHandler.ProductsOnSale.Clear();
				MessagingCenter.Unsubscribe<MenuViewModel2, TopupResult>(subscriber, "TopupCompleted");
			}
			Assert.Equal("love20", completed?.ProductId);
			// The user id given to topupLovePackage comes back as the purchase payload, as the
			// string "1001".
			Assert.Equal("1001", completed?.Payload);
			// The purchase is marked consumed so it is not left unconsumed for later facts.
			services.markAllUnconsumedAsConsumed();
		}

		[Fact]
		public void TapOnAPersonTileReachesThePersonGrid()
		{
			var main = TestApp.Start();
			var user = new UserV1(JObject.Parse("{\"Id\":1002,\"Name\":\"Ильдар\",\"LastVisitDate\":\"13.12.2026 10:00:00\",\"Age\":30,\"PhotoCount\":0,\"AccountStatus\":1,\"Gender\":1,\"Location\":\"347_3073_37774\"}"));
			// The sizes are set on the grid directly rather than measured from a screen.
			var grid = new PersonGridListView { Items = new[] { user }, DisplayWidth = 411, DisplayHeight = 731, SquareWidthMiddle = 137, SquareHeightMiddle = 182 };
			object tapped = null;
			grid.ItemSelected += (sender, e) => tapped = e.SelectedItem;
			var renderer = new PersonGridListViewRenderer();
			main.Run(() =>
			{
				renderer.SetElement(grid);
				// Clicking position 0 of the native list must map back to the first and only Forms
				// item.
				renderer.Control.PerformItemClick(0);
			});
			// ItemSelected hands over the same UserV1 object that Items holds, not a copy or
			// wrapper.
			Assert.Same(user, tapped);
		}

		[Fact]
		public void AnActivityCreatedAgainInTheSameProcessHostsTheApp()
		{
			TestApp.Start();
			// Relaunch makes a new MainActivity in the running process, and CurrentMainActivity
			// must then point to it rather than the earlier one.
			var again = ActivityThread.Relaunch<MainActivity>();
			Assert.Same(again, MainActivity.CurrentMainActivity);
			// What the app shows from now on is made in the new activity, not the finished one.
			Assert.Same(again, TestApp.Run(() => new PersonGridListViewRenderer()).Context);
		}

		[Fact]
		public void EntriesAndEditorsReportTheKeyboardUntilTheirPageCloses()
		{
			TestApp.Start();
			var entry = new MyEntry2();
			var editor = new MyEditor();
			// Each report keeps the sender's tag, the height and the visibility flag; the screen
			// argument is not kept.
			var reports = new List<(string, int, bool)>();
			entry.OnKeyboardHeightCounted += (height, screen, isVisible) => reports.Add(("entry", height, isVisible));
			// Unlike the entry's event, the editor's event also passes its sender.
			editor.OnKeyboardHeightCounted += (sender, height, screen, isVisible) => reports.Add(("editor", height, isVisible));
			try
			{
				TestApp.Run(() =>
				{
					var entryRenderer = new MyEntry2Renderer();
					entryRenderer.SetElement(entry);
					var editorRenderer = new MyEditorRenderer();
					editorRenderer.SetElement(editor);
					// Each fills the screen, as its page does.
					entryRenderer.SetMeasuredDimension(1080, 1920);
					editorRenderer.SetMeasuredDimension(1080, 1920);
					// The user taps the editor and the keyboard comes up.
					editorRenderer.Control.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 100, 100, 0));
					// KeyboardHeight is a static value here; setting it and then dispatching a
					// global layout is how the keyboard coming up is played out.
					Android.Views.View.KeyboardHeight = 720;
					// Each renderer reports on its own global layout, so both report 720 with the
					// keyboard shown.
					entryRenderer.ViewTreeObserver.DispatchOnGlobalLayout();
					editorRenderer.ViewTreeObserver.DispatchOnGlobalLayout();
					// The editor's page closes; the keyboard going down is no longer its business.
					editorRenderer.Dispose();
					Android.Views.View.KeyboardHeight = 0;
					// This layout comes after Dispose and must add no report.
					editorRenderer.ViewTreeObserver.DispatchOnGlobalLayout();
				});
			}
			finally
			{
				// The static height is reset even if Run throws, so later facts see no keyboard.
				Android.Views.View.KeyboardHeight = 0;
			}
			// Only two reports arrive: the entry never gets a layout after the height drops to 0,
			// and the disposed editor stays silent.
			Assert.Equal(new[] { ("entry", 720, true), ("editor", 720, true) }, reports);
		}

		[Fact]
		public void FieldsWithoutABackgroundColourAreWhite()
		{
			TestApp.Start();
			var white = new Android.Graphics.Color(255, 255, 255);
			TestApp.Run(() =>
			{
				var city = new MyAutocompleteRenderer();
				city.SetElement(new MyAutocomplete());
				var name = new MyEntry2Renderer();
				name.SetElement(new MyEntry2());
				// The autocomplete's background is set on its inner AutoEditText, while the
				// entry's is set on its control itself.
				Assert.Equal(new[] { white, white }, new[] { city.Control.AutoEditText.BackgroundColor, name.Control.BackgroundColor });
			});
		}

		/// <summary>
		/// Someone leaves the grid, and a comment leaves the list before its deletion is announced:
		/// every other one keeps a row of its own.
		/// </summary>
		[Fact]
		public void GridAndCommentsShowEachItemOnceWhenAnEarlierOneLeaves()
		{
			TestApp.Start();
			// Builds users from the same JSON as the tap fact; only the id and name differ.
			UserV1 User(int id, string name) => new UserV1(JObject.Parse("{\"Id\":" + id + ",\"Name\":\"" + name + "\",\"LastVisitDate\":\"13.12.2026 10:00:00\",\"Age\":30,\"PhotoCount\":0,\"AccountStatus\":1,\"Gender\":1,\"Location\":\"347_3073_37774\"}"));
			var users = new[] { User(1002, "Ильдар"), User(1004, "Тимур"), User(1006, "Андрей") };
			var grid = new PersonGridListView { Items = users, DisplayWidth = 411, DisplayHeight = 731, SquareWidthMiddle = 137, SquareHeightMiddle = 182 };
			var renderer = new PersonGridListViewRenderer();
			TestApp.Run(() =>
			{
				renderer.SetElement(grid);
				// The middle user is removed after SetElement, so the grid has to update an
				// adapter that is already bound.
				grid.Items = new[] { users[0], users[2] };
			});
			// The grid takes the change after what is already posted.
			Assert.Equal(new[] { 1002, 1006 }, TestApp.Run(() => ((ListViewAdapter)renderer.Control.GetAdapter()).Items.Cast<UserWrapper>().Select(u => u.user.Id).ToList()));

			// Each comment id is "c-" followed by its text, so the three ids differ and said[0]
			// can be named in DeletedItemsIds.
			Comment Said(string text) => new Comment("", "Гульназ", 1005, false, "12.12.2026 10:00:00", text, "c-" + text);
			var said = new[] { Said("Красиво"), Said("Где это?"), Said("В Казани") };
			var comments = new CommentListView { Items = said };
			Assert.Equal(new[] { "Где это?", "В Казани" }, TestApp.Run(() =>
			{
				var list = new CommentListViewRenderer();
				list.SetElement(comments);
				// The first comment leaves Items before DeletedItemsIds names it, so the deletion
				// points at a row that is already gone, and the other two must still appear once
				// each.
				comments.Items = said.Skip(1).ToList();
				comments.DeletedItemsIds = new HashSet<string> { said[0].CommentId };
				// The adapter is read inside the same Run, right after both changes.
				return ((ListViewAdapter)list.Control.GetAdapter()).Items.Cast<CommentWrapper>().Select(c => c.comment.MesText).ToList();
			}));
		}

		/// <summary>
		/// Starts the example as the README does, in a home of its own, and returns what it printed.
		/// </summary>
		static string RunExample(string home)
		{
			// Walks up from the test binary's folder to the one holding TorteZa.sln, where the
			// example project sits.
			var root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "TorteZa.sln")))
				root = Path.GetDirectoryName(root);
			// --no-build runs the example as last built, so it has to be built before the tests
			// run.
			var start = new ProcessStartInfo("dotnet", "run --no-build --project \"" + Path.Combine(root, "example") + "\"")
			{
				RedirectStandardOutput = true,
				UseShellExecute = false
			};
			// HOME sends the example to the temporary home for its Documents/torteza.db, and
			// TORTEZA_SERVER sends it to the test server.
			start.Environment["HOME"] = home;
			start.Environment["TORTEZA_SERVER"] = TestApp.Server;
			using var process = Process.Start(start);
			// Output is read asynchronously before waiting, so a full output pipe cannot stall the
			// child while WaitForExit waits.
			var output = process.StandardOutput.ReadToEndAsync();
			// 60000 ms gives the example one minute to finish.
			Assert.True(process.WaitForExit(60000), "the example did not end");
			return output.Result;
		}
	}
}
