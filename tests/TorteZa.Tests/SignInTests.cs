using TorteZa.ViewModels.UserPagePages;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// J1: signing in through the login page.
	/// </summary>
	[Collection("App")]
	public class SignInTests
	{
		[Fact]
		public void SignInLandsOnTheUsersOwnProfileFromTheServer()
		{
			var page = TestApp.SignIn("aliya@example.com", "aliya123");
			var user = TestApp.Run(() => ((MyScreenViewModel)page.BindingContext).User);
			Assert.Equal(1001, user.Id);
			Assert.Equal("Алия", user.Name);
			Assert.Equal(2, user.PhotoCount);

			TestApp.OpenFromMenu("Онлайн");
			TestApp.WaitForPage<TorteZa.Views.UserListPages.OnlineTelerikScreenPage2>();
		}
	}
}
