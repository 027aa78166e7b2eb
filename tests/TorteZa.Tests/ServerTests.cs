/*
 * Exercises the REST server over HTTP with one server per test: xUnit creates a new instance of
 * the class for each test, so the constructor's start and Dispose's stop bracket every test.
 * Requests go through HttpClients built by Client, which carries the ticket from restuser/login in
 * a Cookie header, and SignIn logs in and returns such a client. Small helpers send GETs or form
 * POSTs, parse replies with Newtonsoft.Json and pull user ids out of list replies. The tests check
 * who may see, change or delete what, and how lists, counts and balances follow from earlier
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using TorteZa.Helpers;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// The stand-in REST server's rules, through HTTP. Each test gets its own server on a free
	/// port, fresh from seed.json (Алия 1001 in Kazan, Ильдар 1002, Мария 1003 in Moscow, …).
	/// </summary>
	[Collection("App")]
	public class ServerTests : IDisposable
	{
		/// <summary>
		/// Started by the constructor and stopped in Dispose.
		/// </summary>
		readonly WebApplication server;
		readonly string url;

		public ServerTests()
		{
			// Port 0 lets the system pick a free port.
			server = TorteZa.Server.Program.Start("http://127.0.0.1:0");
			// The address actually bound, including the chosen port.
			url = server.Urls.First();
		}

		public void Dispose()
		{
			// Blocks until the server has stopped, before the next test starts its own.
			server.StopAsync().Wait();
		}

		/// <summary>
		/// A client that sends the ticket of the given seed user as the app does.
		/// </summary>
		async Task<HttpClient> SignIn(string email, string password)
		{
			// The ticket in the login reply identifies the caller on later requests.
			var reply = JObject.Parse(await Post(Client(null), "restuser/login", ("email", email), ("password", password)));
			return Client((string)reply["ticket"]);
		}

		HttpClient Client(string ticket)
		{
			// Cookies are off, so the handler sends the Cookie header added here and keeps none
			// from replies.
			var client = new HttpClient(new HttpClientHandler { UseCookies = false }) { BaseAddress = new Uri(url) };
			if (ticket != null)
				client.DefaultRequestHeaders.Add("Cookie", "ticket=" + ticket);
			return client;
		}

		static Task<string> Get(HttpClient client, string path) => client.GetStringAsync(path);

		static async Task<string> Post(HttpClient client, string path, params (string, string)[] form)
		{
			var reply = await client.PostAsync(path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));
			return await reply.Content.ReadAsStringAsync();
		}

		static async Task<JObject> User(HttpClient client, int id) => JObject.Parse(await Get(client, "restuser/GetUserByIdJSON?id=" + id));

		static async Task<int[]> Ids(HttpClient client, string path) => JArray.Parse(await Get(client, path)).Select(u => (int)u["Id"]).ToArray();

		static async Task<int[]> Search(HttpClient client, params (string, string)[] form) =>
			JArray.Parse(await Post(client, "restuser/SearchUsers", form)).Select(u => (int)u["Id"]).ToArray();

		static async Task<(int Messages, int Notifications)> NewCount(HttpClient client)
		{
			// The reply is a JSON string such as "\"4_2\""; the quotes are trimmed and the text is
			// split at the underscore, giving (4, 2).
			var parts = (await Get(client, "restuser/GetNewCount")).Trim('"').Split('_');
			return (int.Parse(parts[0]), int.Parse(parts[1]));
		}

		[Fact]
		public async Task TicketIdentifiesTheCallerAndOnlyErrorLogsGoWithoutOne()
		{
			var anonymous = Client(null);
			// A wrong password gives status "0".
			Assert.Equal("0", (string)JObject.Parse(await Post(anonymous, "restuser/login", ("email", "aliya@example.com"), ("password", "wrong")))["status"]);
			// The e-mail matches after trimming spaces and regardless of case.
			var login = JObject.Parse(await Post(anonymous, "restuser/login", ("email", " Aliya@Example.com "), ("password", "aliya123")));
			Assert.Equal("1", (string)login["status"]);
			Assert.Equal(1001, (int)login["user"]["Id"]);

			var aliya = Client((string)login["ticket"]);
			// A caller sees their own cash; another user's record carries none.
			Assert.Equal(20, (int)(await User(aliya, 1001))["Cash"]);
			Assert.Null((await User(aliya, 1002))["Cash"]);

			// Without a ticket, or with one the server never issued, user calls are refused with
			// 401.
			Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("restuser/GetNewCount")).StatusCode);
			Assert.Equal(HttpStatusCode.Unauthorized, (await Client("forged").GetAsync("restmail/Inbox?mode=all&offset=0&count=20")).StatusCode);
			// Error logging is accepted without a ticket.
			Assert.Equal(HttpStatusCode.OK, (await anonymous.PostAsync("restuser/LogMobileError", new FormUrlEncodedContent(new Dictionary<string, string> { ["message"] = "start" }))).StatusCode);
		}

		[Fact]
		public async Task RegistrationRefusesATakenEmailAndPlacesTheUserByCity()
		{
			var anonymous = Client(null);
			// An e-mail already registered is refused whatever its case.
			Assert.Equal("Пользователь с таким email уже существует", await Post(anonymous, "restuser/Registration",
				("cityId", "37774"), ("email", "ALIYA@example.com"), ("name", "Вторая"), ("password", "123"), ("year", "1990"), ("month", "1"), ("day", "1"), ("gender", "2")));

			var reply = JObject.Parse(await Post(anonymous, "restuser/Registration",
				("cityId", "39828"), ("email", "new@example.com"), ("name", "Олег"), ("password", "secret"), ("year", "1990"), ("month", "3"), ("day", "25"), ("gender", "1")));
			Assert.Equal("1", (string)reply["status"]);
			// Location joins the country, region and city ids with underscores; only the city is
			// sent, and the other two come from it.
			Assert.Equal("347_3000_39828", (string)reply["user"]["Location"]);
			// The birth date is built from year, month and day, and returned as dd.MM.yyyy
			// HH:mm:ss.
			Assert.Equal("25.03.1990 00:00:00", (string)reply["user"]["DateBirth"]);
			// The new account can sign in at once.
			Assert.Equal("1", (string)JObject.Parse(await Post(anonymous, "restuser/login", ("email", "new@example.com"), ("password", "secret")))["status"]);
		}

		[Fact]
		public async Task ProfileIsComputedAndAnUnknownIdIsADeletedUser()
		{
			var aliya = await SignIn("aliya@example.com", "aliya123");
			var maria = await User(aliya, 1003);
			var lastVisit = DateTime.ParseExact((string)maria["LastVisitDate"], "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
			// At the start, user 1003 has not been seen in the last ten minutes.
			Assert.True(lastVisit < DateTime.Now.AddMinutes(-10));
			// Age counts years since 1995 and is one less while the current date is still before
			// the 25th of January.
			Assert.Equal(DateTime.Today.Year - 1995 - (DateTime.Today < new DateTime(DateTime.Today.Year, 1, 25) ? 1 : 0), (int)maria["Age"]);
			Assert.Equal("347_3000_39828", (string)maria["Location"]);
			Assert.Equal(1, (int)maria["PhotoCount"]);

			// Every call of a signed-in user is a visit: a sign-in makes Мария online.
			await SignIn("maria@example.com", "maria123");
			lastVisit = DateTime.ParseExact((string)(await User(aliya, 1003))["LastVisitDate"], "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
			// Just signed in, so the last visit now falls within ten minutes.
			Assert.True(lastVisit > DateTime.Now.AddMinutes(-10));

			// An id with no user returns a record with AccountStatus 0 rather than an error.
			Assert.Equal(0, (int)(await User(aliya, 999))["AccountStatus"]);
		}

		[Fact]
		public async Task FavouritesAndBansAnswerTheClientTextsAndShowOnlyToTheCaller()
		{
			var maria = await SignIn("maria@example.com", "maria123");
			var ildar = await SignIn("ildar@example.com", "ildar123");

			// The reply texts are the ones the app shows.
			Assert.Contains("Добавлен в избранные", await Get(maria, "restuser/AddUserToFavorites?id=1010"));
			Assert.True((bool)(await User(maria, 1010))["IsFavorite"]);
			// The flag is per caller: another user still sees false.
			Assert.False((bool)(await User(ildar, 1010))["IsFavorite"]);
			Assert.Contains(1010, await Ids(maria, "restuser/GetFavoriteUsers?p=0&pageSize=20"));
			Assert.Contains("Удален из избранных", await Get(maria, "restuser/RemoveUserFromFavorites?id=1010"));
			Assert.False((bool)(await User(maria, 1010))["IsFavorite"]);

			Assert.Contains("Забанен", await Get(maria, "restuser/BanUser?id=1010"));
			Assert.True((bool)(await User(maria, 1010))["IsBaned"]);
			// Bans are per caller in the same way.
			Assert.False((bool)(await User(ildar, 1010))["IsBaned"]);
			Assert.Contains("Разбанен", await Get(maria, "restuser/UnbanUser?id=1010"));
			Assert.False((bool)(await User(maria, 1010))["IsBaned"]);
		}

		[Fact]
		public async Task QuestionnaireSavesChangeTheProfile()
		{
			var ildar = await SignIn("ildar@example.com", "ildar123");
			// Each save answers "ok" as a JSON string, quotes included.
			Assert.Equal("\"ok\"", await Post(ildar, "restuser/SaveDateForm1", ("name", "Ильдар Р."), ("birthDate", "1990-03-25"),
				("countryId", "347"), ("regionId", "3000"), ("cityId", "39828"), ("aboutMe", "Переехал в Москву")));
			Assert.Equal("\"ok\"", await Post(ildar, "restuser/SaveDateForm2", ("height", "185"), ("smoke", "Не курю")));
			Assert.Equal("\"ok\"", await Post(ildar, "restuser/SaveDateForm3", ("userQuestMeetingFor", "Дружба и общение"), ("userPartnerAgeFrom", "25")));

			var me = await User(ildar, 1002);
			Assert.Equal("Ильдар Р.", (string)me["Name"]);
			// birthDate sent as year-month-day comes back in the server's date format.
			Assert.Equal("25.03.1990 00:00:00", (string)me["DateBirth"]);
			Assert.Equal("347_3000_39828", (string)me["Location"]);
			Assert.Equal("Переехал в Москву", (string)me["QuestAboutme"]);
			// Questionnaire values come back as strings.
			Assert.Equal("185", (string)me["QuestHeight"]);
			Assert.Equal("Не курю", (string)me["QuestSmoke"]);
			Assert.Equal("Дружба и общение", (string)me["QuestMeetingFor"]);
			Assert.Equal("25", (string)me["PartnerAgeFrom"]);
		}

		[Fact]
		public async Task OnlineListHoldsOthersSeenInTheLastTenMinutes()
		{
			var aliya = await SignIn("aliya@example.com", "aliya123");
			// cityId 0 and gender 0 put no filter on place or gender.
			var online = await Ids(aliya, "restuser/GetOnlineUsers?cityId=0&gender=0&p=0&pageSize=100");
			// 1002 is online at the start and 1003 is not, and the caller is left out of the list.
			Assert.Contains(1002, online);
			Assert.DoesNotContain(1003, online);
			Assert.DoesNotContain(1001, online);
			// gender 2 drops 1002.
			Assert.DoesNotContain(1002, await Ids(aliya, "restuser/GetOnlineUsers?cityId=0&gender=2&p=0&pageSize=100"));
			// city 37774 drops 1007.
			Assert.DoesNotContain(1007, await Ids(aliya, "restuser/GetOnlineUsers?cityId=37774&gender=0&p=0&pageSize=100"));
		}

		[Fact]
		public async Task RecommendationsLeaveOutTheCallerRatedAndBannedUsers()
		{
			var aliya = await SignIn("aliya@example.com", "aliya123");
			// Zeros put no filter on gender, age or city.
			const string path = "restuser/GetRecomendedUsers?userId=1001&gender=0&ageFrom=0&ageTo=0&cityId=0";
			var first = await Ids(aliya, path);
			Assert.Contains(1002, first);
			Assert.Contains(1010, first);
			Assert.DoesNotContain(1004, first);
			Assert.DoesNotContain(1006, first);
			Assert.DoesNotContain(1008, first);
			Assert.DoesNotContain(1003, first);

			// isLiked=0 rates 1002 without a like, and a rated user leaves the list.
			await Get(aliya, "restuser/ViewUserDating?userId=1002&isLiked=0");
			var artem = await SignIn("artem@example.com", "artem123");
			// A user who has banned the caller leaves the caller's list too.
			await Get(artem, "restuser/BanUser?id=1001");
			// With 1002 rated and 1010 banning the caller, nothing is left, so the first list held
			// no one else.
			Assert.Empty(await Ids(aliya, path));
		}

		[Fact]
		public async Task SearchFiltersByGenderAgePlaceOnlineAndPhoto()
		{
			var ildar = await SignIn("ildar@example.com", "ildar123");
			(string, string) Field(string name, object value) => (name, value.ToString());
			(string, string)[] Form(int ageFrom, int cityId, bool online, bool photo, int p = 0) => new[]
			{
				Field("Gender", 2), Field("AgeFrom", ageFrom), Field("AgeTo", 100), Field("CountryID", 347), Field("RegionID", 3073), Field("CityID", cityId),
				("IsOnline", online ? "true" : "false"), ("OnlyWithPhoto", photo ? "true" : "false"), Field("p", p),
			};

			// Gender 2 in country 347 and region 3073 gives three users; their order is not fixed,
			// so they are sorted before comparing.
			Assert.Equal(new[] { 1001, 1005, 1009 }, (await Search(ildar, Form(0, 0, false, false))).OrderBy(i => i));
			// City 37774 narrows the result to two.
			Assert.Equal(new[] { 1001, 1009 }, (await Search(ildar, Form(0, 37774, false, false))).OrderBy(i => i));
			// The photo filter leaves only 1001.
			Assert.Equal(new[] { 1001 }, await Search(ildar, Form(0, 37774, false, true)));
			Assert.Equal(new[] { 1001 }, await Search(ildar, Form(0, 0, true, false)));
			// AgeFrom set to 1001's own age leaves only 1001, so the other two are younger.
			Assert.Equal(new[] { 1001 }, await Search(ildar, Form((int)(await User(ildar, 1001))["Age"], 0, false, false)));
			// Page 1 lies past the end of three results.
			Assert.Empty(await Search(ildar, Form(0, 0, false, false, 1)));
		}

		[Fact]
		public async Task NearListIsOrderedByRangeFromSentLocations()
		{
			var ildar = await SignIn("ildar@example.com", "ildar123");
			// Puts 1002 at the point the next request searches from.
			await Get(ildar, "restuser/UpdateUserLocation?id=1002&x=59.9&y=30.3");

			var elena = await SignIn("elena@example.com", "elena123");
			var near = JArray.Parse(await Get(elena, "restuser/GetNearUsers?id=1007&x=59.9&y=30.3&p=0&pageSize=20"));
			Assert.Equal(1002, (int)near[0]["Id"]);
			// The same coordinates give range 0, so 1002 comes first.
			Assert.Equal(0, (double)near[0]["Range"]);
			var ranges = near.Select(u => (double)u["Range"]).ToList();
			// Ranges ascend.
			Assert.Equal(ranges.OrderBy(r => r), ranges);
			Assert.DoesNotContain(near, u => (int)u["Id"] == 1009);
		}

		[Fact]
		public async Task ViewsMakeGuestsSeenAndAVisitNotification()
		{
			var artem = await SignIn("artem@example.com", "artem123");
			await Get(artem, "restuser/ViewUser?userId=1003");

			var maria = await SignIn("maria@example.com", "maria123");
			Assert.Equal(new[] { 1010, 1001 }, await Ids(maria, "restuser/GetGuestUsers?p=0&pageSize=20"));
			Assert.Equal(new[] { 1003 }, await Ids(artem, "restuser/GetSeenUsers?p=0&pageSize=20"));
			var notification = JArray.Parse(await Get(maria, "restuser/GetUserNotifications?userId=1003&p=1&pageSize=20"))[0];
			Assert.Equal(1010, (int)notification["FromId"]);
			Assert.Contains("<ua_1010>Артём</ua>", (string)notification["Description"]);
		}

		[Fact]
		public async Task LikesRaiseThePopularListAndPaidRatingsTheBeautifulOne()
		{
			// Three different users like 1009.
			foreach (var (email, password) in new[] { ("andrey@example.com", "andrey123"), ("ruslan@example.com", "ruslan123"), ("artem@example.com", "artem123") })
				await Get(await SignIn(email, password), "restuser/ViewUserDating?userId=1009&isLiked=1");
			var timur = await SignIn("timur@example.com", "timur123");
			var popular = JObject.Parse(await Get(timur, "restuser/GetPopularUsers?inMyRegion=False&inMyAgeCategory=False&p=0"));
			// Three likes put 1009 first among the girls in the popular list.
			Assert.Equal(1009, (int)popular["Girls"][0]["Id"]);
			Assert.NotEmpty(popular["Guys"]);

			// A paid rating of one photo, charged in love.
			await Get(timur, "restpayment/PhotoRate?isPayByLove=True&code=58100&photoId=5930360100e6f39f75f4603ddf3fb9fd");
			var beautiful = JObject.Parse(await Get(timur, "restuser/GetBeautyUsers?inMyRegion=False&inMyAgeCategory=False&p=0"));
			// The rated photo's owner, 1005, heads the beautiful list, and the likes alone do not
			// bring 1009 into it.
			Assert.Equal(1005, (int)beautiful["Girls"][0]["Id"]);
			Assert.DoesNotContain(beautiful["Girls"], u => (int)u["Id"] == 1009);
		}

		[Fact]
		public async Task MessagesCountUntilTheConversationIsFetched()
		{
			var aliya = await SignIn("aliya@example.com", "aliya123");
			var ildar = await SignIn("ildar@example.com", "ildar123");
			// Counts read before sending, for the differences below.
			var before = await NewCount(aliya);

			var sent = JObject.Parse(await Post(ildar, "restmail/SendMessage", ("fromId", "1002"), ("toId", "1001"), ("msg", "Жду ответа")));
			Assert.Equal(1001, (int)sent["ToId"]);
			Assert.False((bool)sent["IsRead"]);
			// The message adds one to both counts.
			Assert.Equal((before.Messages + 1, before.Notifications + 1), await NewCount(aliya));
			var unread = JArray.Parse(await Get(aliya, "restmail/Inbox?mode=unread&offset=0&count=20"));
			// Three messages from 1002 are unread, counting the new one.
			Assert.Equal(3, (int)unread.First(r => (int)r["MailInfo"]["Key"]["CorrespondentID"] == 1002)["MailInfo"]["UCount"]);

			var talk = JArray.Parse(await Get(aliya, "restmail/GetMessages?correspondentId=1002&offset=0&count=2"));
			Assert.Equal(new[] { "В субботу вечером?", "Жду ответа" }, talk.Select(m => (string)m["Msg"]));
			// Fetching two messages of the conversation marks all of it read: before + 1, minus
			// the three from 1002, gives before − 2.
			Assert.Equal(before.Messages - 2, (await NewCount(aliya)).Messages);
			Assert.DoesNotContain(JArray.Parse(await Get(aliya, "restmail/Inbox?mode=unread&offset=0&count=20")), r => (int)r["MailInfo"]["Key"]["CorrespondentID"] == 1002);
			// mode=online leaves out 1003, who is not online.
			Assert.DoesNotContain(JArray.Parse(await Get(aliya, "restmail/Inbox?mode=online&offset=0&count=20")), r => (int)r["MailInfo"]["Key"]["CorrespondentID"] == 1003);

			var notifications = JArray.Parse(await Get(aliya, "restuser/GetUserNotifications?userId=1001&p=1&pageSize=20"));
			// The newest notification carries the message text.
			Assert.Equal("Жду ответа", (string)notifications[0]["BottomDescription"]);
			// Fetching the notifications clears their count.
			Assert.Equal(0, (await NewCount(aliya)).Notifications);
		}

		[Fact]
		public async Task CommentsComeOldestFirstAndOnlyTheAuthorOrPhotoOwnerDeletes()
		{
			const string photo = "662e36bc355caabce403205f554bec23";
			var timur = await SignIn("timur@example.com", "timur123");
			var comment = JObject.Parse(await Post(timur, "restcomment/SendComment", ("photoId", photo), ("text", "Чудесно")));
			// AuthorId is the caller's id, 1004.
			Assert.Equal(1004, (int)comment["AuthorId"]);
			var comments = JArray.Parse(await Get(timur, $"restcomment/GetComments?photoId={photo}&offset=0&count=10"));
			// Oldest comment first.
			Assert.Equal(new[] { "Красиво!", "Чудесно" }, comments.Select(c => (string)c["Text"]));
			// offset counts from the newest end: offset 1 drops the newest comment and leaves the
			// older one.
			Assert.Equal(new[] { "Красиво!" }, JArray.Parse(await Get(timur, $"restcomment/GetComments?photoId={photo}&offset=1&count=10")).Select(c => (string)c["Text"]));

			var aliya = await SignIn("aliya@example.com", "aliya123");
			var notification = JArray.Parse(await Get(aliya, "restuser/GetUserNotifications?userId=1001&p=1&pageSize=20"))[0];
			// The photo's owner is notified, and RemoveKey1 names the photo.
			Assert.Contains("комментарий к", (string)notification["Description"]);
			Assert.Equal(photo, (string)notification["RemoveKey1"]);

			var ildar = await SignIn("ildar@example.com", "ildar123");
			// The caller is neither the author nor the photo's owner.
			Assert.Equal("У вас нет прав для удаления данного комментария", await Get(ildar, "restcomment/DeleteComment?commentId=" + comment["Id"]));
			// The photo's owner may delete another user's comment.
			await Get(aliya, "restcomment/DeleteComment?commentId=" + comment["Id"]);
			Assert.Single(JArray.Parse(await Get(timur, $"restcomment/GetComments?photoId={photo}&offset=0&count=10")));
		}

		[Fact]
		public async Task FirstUploadBecomesMainAndIsServedBack()
		{
			var andrey = await SignIn("andrey@example.com", "andrey123");
			// A small buffer, expected back byte for byte.
			var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
			async Task<string> Upload()
			{
				// Sent as the multipart field "file".
				var content = new MultipartFormDataContent { { new ByteArrayContent(jpeg), "file", "photo.jpg" } };
				return (string)JObject.Parse(await (await andrey.PostAsync("restphoto/UploadPhoto", content)).Content.ReadAsStringAsync())["ID"];
			}
			var first = await Upload();
			var second = await Upload();

			var me = await User(andrey, 1006);
			// The first upload becomes main, and the second does not replace it.
			Assert.Equal(first, (string)me["Photo"]);
			Assert.Equal(2, (int)me["PhotoCount"]);
			var photos = JArray.Parse(await Get(andrey, "restphoto/GetUserPhotos?userId=1006"));
			// A fresh client with no base address and no ticket fetches the file, so FullSizeUrl
			// is absolute.
			Assert.Equal(jpeg, await new HttpClient().GetByteArrayAsync((string)photos[0]["FullSizeUrl"]));

			var ildar = await SignIn("ildar@example.com", "ildar123");
			// Another user cannot delete the photo.
			Assert.Equal("Это не ваше фото", await Get(ildar, "restphoto/DeletePhoto?photoId=" + first));
			// The main photo switches to the second upload.
			await Get(andrey, "restphoto/MakeMainPhoto?photoId=" + second);
			Assert.Equal(second, (string)(await User(ildar, 1006))["Photo"]);
			await Get(andrey, "restphoto/DeletePhoto?photoId=" + second);
			// Deleting the main photo makes the remaining one main again.
			Assert.Equal(first, (string)(await User(ildar, 1006))["Photo"]);
		}

		[Fact]
		public async Task PaymentsChargeCashOrMpAtThePriceOfTheCodeOrRefuse()
		{
			var timur = await SignIn("timur@example.com", "timur123");
			// isPayByLove false pays for the gift in moderation points, and isAnonym hides the
			// sender.
			await Post(timur, "restpayment/Gift", ("toUserId", "1007"), ("text", "Вам!"), ("giftId", "74"), ("isAnonym", "true"), ("isShowAll", "true"), ("isPayByLove", "false"), ("code", "56777"));
			await Get(timur, "restpayment/PhotoRate?isPayByLove=True&code=58810&photoId=fec3cf23e82cc513764e02d5e1ded24c");
			var me = await User(timur, 1004);
			// MP falls by 9 × 50, from 1000 to 550, and Cash falls by 3 for the rating paid in
			// love.
			Assert.Equal(1000 - 9 * 50, (int)me["MP"]);
			Assert.Equal(40 - 3, (int)me["Cash"]);

			var elena = await SignIn("elena@example.com", "elena123");
			var notifications = JArray.Parse(await Get(elena, "restuser/GetUserNotifications?userId=1007&p=1&pageSize=20"));
			// Newest first: the rating notification, then the gift.
			Assert.Contains("10 баллов", (string)notifications[0]["Description"]);
			Assert.Equal("Вам!", (string)notifications[1]["BottomDescription"]);
			// The anonymous gift reaches the recipient with FromId 0.
			Assert.Equal(0, (int)notifications[1]["FromId"]);

			var gulnaz = await SignIn("gulnaz@example.com", "gulnaz123");
			// A short balance is refused, and the cash stays at 3.
			Assert.Contains("Недостаточно средств", await Get(gulnaz, "restpayment/InActiveSearch?isPayByLove=True&code=56578&isAllRegions=False"));
			Assert.Equal(3, (int)(await User(gulnaz, 1005))["Cash"]);
		}

		[Fact]
		public async Task ActiveSearchShowsThePayerInTheirRegionOrEverywhere()
		{
			var elena = await SignIn("elena@example.com", "elena123");
			var ildar = await SignIn("ildar@example.com", "ildar123");
			// Not in the strip before paying.
			Assert.DoesNotContain(1007, await Ids(elena, "restuser/GetActiveSearchUsers"));

			// Paid in love for the payer's own region (isAllRegions=False).
			await Get(elena, "restpayment/InActiveSearch?isPayByLove=True&code=56578&isAllRegions=False");
			Assert.Contains(1007, await Ids(elena, "restuser/GetActiveSearchUsers"));
			// 1002 is outside that region.
			Assert.DoesNotContain(1007, await Ids(ildar, "restuser/GetActiveSearchUsers"));
			// Тимур paid for all regions, Алия for hers (Tatarstan).
			Assert.Contains(1004, await Ids(elena, "restuser/GetActiveSearchUsers"));
			Assert.DoesNotContain(1001, await Ids(elena, "restuser/GetActiveSearchUsers"));
		}

		[Fact]
		public async Task TopupCreditsEachSignedOrderOnce()
		{
			var maria = await SignIn("maria@example.com", "maria123");
			// Topup builds the request path; Code computes the code from the product and order in
			// the form the server checks.
			string Topup(string product, string order, string code) => $"restuser/TopupLove?productId={product}&orderId={order}&code={code}";
			string Code(string product, string order) => Util.SCrc($"TOPUP_SALT_PREFIX_{product}-TOPUP_SALT_MIDDLE{order}TOPUP_SALT_SUFFIX");

			// A code computed for another product is refused for love50.
			Assert.DoesNotContain("успешно пополнен", await Get(maria, Topup("love50", "GPA.1", Code("love100", "GPA.1"))));
			Assert.Contains("успешно пополнен", await Get(maria, Topup("love50", "GPA.1", Code("love50", "GPA.1"))));
			// The same order sent again gets the same success reply.
			Assert.Contains("успешно пополнен", await Get(maria, Topup("love50", "GPA.1", Code("love50", "GPA.1"))));
			// The balance counts the order once, which the repeated reply alone cannot show.
			Assert.Equal(55, (int)(await User(maria, 1003))["Cash"]);
		}
	}
}
