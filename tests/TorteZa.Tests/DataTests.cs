/*
 * Checks the SQLite cache that the DAL reads its sign-in state from, and the HTTP requests BaseDAL
 * sends. Facts add cache rows through TorteZaDatabase, read them back through UserDAL and BaseDAL,
 * and then remove what they added or reset UserDAL's static user fields. The request facts point
 * TORTEZA_SERVER at a loopback address and restore it in finally. Answer acts as the server on a
 * raw TCP listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TorteZa.DAL;
using TorteZa.Data;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// The local cache and the HTTP layer under every DAL.
	/// </summary>
	[Collection("App")]
	public class DataTests
	{
		public DataTests()
		{
			TestApp.Start();
		}

		[Fact]
		public void SignedInProfileIsReadFromTheCacheUntilCleared()
		{
			// CurrentUser and CurrentUserId are static and may still hold a user from an earlier
			// fact, so they are cleared to force a read from the cache.
			UserDAL.CurrentUser = null;
			UserDAL.CurrentUserId = 0;
			TorteZaDatabase.AddItem(new DBCacheItem("cik-userid", "77", "dct", 200000, false));
			TorteZaDatabase.AddItem(new DBCacheItem("cik-user77", "{\"Id\":77,\"Name\":\"Алия\"}", "uct", 60, false));

			// With no user in memory, CurrentUser is rebuilt from the id in cik-userid (77) and
			// the row cik-user77.
			Assert.Equal("Алия", (string)UserDAL.CurrentUser["Name"]);

			UserDAL.ClearUserCache();
			// After ClearUserCache the profile row is gone; the lookup key is built with GetKey.
			Assert.Null(TorteZaDatabase.GetItem(DBCacheItem.GetKey("cik-user77", "dct", false)));
			UserDAL.CurrentUser = null;
			UserDAL.CurrentUserId = 0;
			TorteZaDatabase.RemoveItem("cik-userid");
		}

		[Fact]
		public void ExpiredTicketCountsAsSignedOut()
		{
			// A lifetime of 0 makes the ticket expire at once, so it reads as absent and no cookie
			// string is made.
			TorteZaDatabase.AddItem(new DBCacheItem("cik-ticket", "old", "dct", 0, false));
			Assert.Null(UserDAL.GetLoginTicket());
			Assert.Null(BaseDAL.GetTicketCookieString());

			TorteZaDatabase.AddItem(new DBCacheItem("cik-ticket", "t1", "dct", 200000, false));
			// A live ticket gives the cookie string "ticket=" followed by its value.
			Assert.Equal("ticket=t1", BaseDAL.GetTicketCookieString());
			UserDAL.ClearLoginTicket();
			Assert.Null(UserDAL.GetLoginTicket());
		}

		[Fact]
		public async Task RequestsGoToTortezaServerWithTheTicketCookie()
		{
			// Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			var saved = Environment.GetEnvironmentVariable("TORTEZA_SERVER");
			// Requests keep their path, but the host app.example is replaced by the address in
			// TORTEZA_SERVER, as the request line asserted below shows.
			Environment.SetEnvironmentVariable("TORTEZA_SERVER", "http://127.0.0.1:" + port);
			TorteZaDatabase.AddItem(new DBCacheItem("cik-ticket", "abc", "dct", 200000, false));
			try
			{
				// The request is started first and awaited only after Answer has replied, so both
				// sides make progress.
				var reply = BaseDAL.MakeAsyncRequest("https://app.example/restuser/GetNewCount", 0);
				var request = await Answer(listener, "200 OK", "\"3_5\"");
				Assert.StartsWith("GET /restuser/GetNewCount ", request);
				Assert.Contains("Cookie: ticket=abc", request);
				// The body comes back as it was sent, quotes included.
				Assert.Equal("\"3_5\"", await reply);

				reply = BaseDAL.MakeAsyncRequest("https://app.example/restuser/GetNewCount", 0);
				await Answer(listener, "500 Internal Server Error", "");
				// A 500 reply makes MakeAsyncRequest return null rather than throw.
				Assert.Null(await reply);
			}
			finally
			{
				listener.Stop();
				Environment.SetEnvironmentVariable("TORTEZA_SERVER", saved);
				UserDAL.ClearLoginTicket();
			}
		}

		[Fact]
		public async Task UnreachableServerAnswersTimeout()
		{
			var saved = Environment.GetEnvironmentVariable("TORTEZA_SERVER");
			// Nothing answers at this address, so the GET and the POST both end in the "timeout"
			// reply.
			Environment.SetEnvironmentVariable("TORTEZA_SERVER", "http://127.0.0.1:9");
			try
			{
				Assert.Equal("timeout", await BaseDAL.MakeAsyncRequest("https://app.example/restuser/GetNewCount", 5));
				Assert.Equal("timeout", await BaseDAL.MakeAsyncPostRequest("https://app.example/restuser/login", new() { new("email", "a") }, true, 5));
			}
			finally
			{
				Environment.SetEnvironmentVariable("TORTEZA_SERVER", saved);
			}
		}

		/// <summary>
		/// Reads the test's request and sends the reply; returns the request's head. Requests the
		/// running app makes meanwhile (its polls) get a 404.
		/// </summary>
		static async Task<string> Answer(TcpListener listener, string status, string body)
		{
			// Keeps accepting connections, because the app's own polls may reach the listener
			// before the test's request does; each one is answered and closed.
			while (true)
			{
				using var client = await listener.AcceptTcpClientAsync();
				var stream = client.GetStream();
				var buffer = new byte[8192];
				var head = "";
				// Reads until the blank line that ends the head; any body is left unread.
				while (!head.Contains("\r\n\r\n"))
					head += System.Text.Encoding.ASCII.GetString(buffer, 0, await stream.ReadAsync(buffer));
				// Only a GET to GetNewCount is the test's own request.
				var mine = head.StartsWith("GET /restuser/GetNewCount ");
				var bytes = System.Text.Encoding.UTF8.GetBytes(mine ? body : "");
				// Content-Length and Connection: close tell the client where the reply ends.
				var answer = $"HTTP/1.1 {(mine ? status : "404 Not Found")}\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n";
				await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes(answer));
				await stream.WriteAsync(bytes);
				if (mine)
					return head;
			}
		}
	}
}
