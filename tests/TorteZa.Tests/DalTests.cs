/*
 * Calls the static DAL classes directly against the test server. The constructor signs in as user
 * 1008 before every fact, since xUnit makes a new instance for each one. TestApp.Call turns each
 * callback-taking DAL method into the string the server returned, which the facts parse as JSON.
 * Photos and Comments read the lists back afterwards, so each upload, send or delete is checked
 * against the server's state and not only against its reply.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// Each DAL class against the server in-process, as Руслан (1008, 7 лав, 150 MP) signed in.
	/// </summary>
	[Collection("App")]
	public class DalTests
	{
		public DalTests()
		{
			TestApp.SignIn("ruslan@example.com", "ruslan123");
		}

		[Fact]
		public void PhotoDalUploadsListsMakesMainAndDeletes()
		{
			// UploadPhoto takes no callback and returns the reply directly; the reply's ID names
			// the new photo.
			var upload = JObject.Parse(PhotoDAL.UploadPhoto(new MemoryStream(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 })));
			var id = (string)upload["ID"];
			Assert.Contains(id, Photos(1008));
			// MakeMainPhotoAsync only has to answer with a non-empty string.
			Assert.False(string.IsNullOrEmpty(TestApp.Call(cb => PhotoDAL.MakeMainPhotoAsync(cb, id))));
			TestApp.Call(cb => PhotoDAL.DeletePhotoAsync(cb, id));
			Assert.DoesNotContain(id, Photos(1008));
		}

		[Fact]
		public void CommentDalSendsListsAndDeletesOwnComment()
		{
			// The comment goes on the first photo of user 1001, which is someone else's photo.
			var photo = Photos(1001).First();
			var sent = JObject.Parse(TestApp.Call(cb => CommentDAL.SendComment(cb, "Красивое фото", photo)));
			Assert.Equal("Красивое фото", (string)sent["Text"]);
			Assert.Contains("Красивое фото", Comments(photo));
			TestApp.Call(cb => CommentDAL.DeleteCommentAsync(cb, (string)sent["Id"]));
			Assert.DoesNotContain("Красивое фото", Comments(photo));
		}

		[Fact]
		public void MailDalSendsAndReadsAConversation()
		{
			// The arguments are the sender, the signed-in 1008, and the recipient, 1007.
			var sent = JObject.Parse(TestApp.Call(cb => MailDAL.SendMessage(cb, 1008, 1007, "Добрый вечер")));
			Assert.Equal("Добрый вечер", (string)sent["Msg"]);
			var messages = JArray.Parse(TestApp.Call(cb => MailDAL.GetMessagesAsync(cb, 1007, 0, 10)));
			// The message just sent is the last one in the conversation list.
			Assert.Equal("Добрый вечер", (string)messages.Last["Msg"]);
			var inbox = JArray.Parse(TestApp.Call(cb => MailDAL.InboxAsync(cb, "all", 0, 10)));
			// Inbox entries nest the correspondent id under MailInfo.Key.
			Assert.Contains(inbox, chat => (int)chat["MailInfo"]["Key"]["CorrespondentID"] == 1007);
			// WriteUsAsync's reply is checked only for length: at most 30 characters.
			Assert.True(TestApp.Call(cb => MailDAL.WriteUsAsync(cb, "Руслан", 1008, "Не грузятся фото", "Техническая проблема")).Length <= 30);
		}

		[Fact]
		public void PaymentDalChargesPointsAndRefusesAShortBalance()
		{
			// The balance does not cover the active search, so the reply starts with the refusal
			// text and nothing is charged.
			Assert.StartsWith("Недостаточно средств", TestApp.Call(cb => PaymentDAL.InActiveSearchAsync(cb, true, "56578", false)));
			var photo = Photos(1001).First();
			// Rating a photo charges 150 points, the whole MP balance named in the class summary,
			// so MP reads 0 afterwards.
			Assert.Contains("Списано 150 баллов", TestApp.Call(cb => PaymentDAL.PhotoRateAsync(cb, false, "58810", photo)));
			Assert.Equal(0, (int)JObject.Parse(TestApp.Call(cb => UserDAL.GetUserByIdAsync(cb, 1008, true)))["MP"]);
		}

		static string[] Photos(int userId) =>
			JArray.Parse(TestApp.Call(cb => PhotoDAL.GetUserPhotosAsync(cb, userId))).Select(p => (string)p["id"]).ToArray();

		static string[] Comments(string photoId) =>
			JArray.Parse(TestApp.Call(cb => CommentDAL.GetCommentsAsync(cb, photoId, 0, 50))).Select(c => (string)c["Text"]).ToArray();
	}
}
