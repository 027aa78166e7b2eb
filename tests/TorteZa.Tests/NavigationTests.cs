/*
 * Checks that navigating with a view model type records a way back that
 * MenuViewModel2.navigateBack follows, starting from an emptied stack.
 */
using TorteZa.ViewModels;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views.CommonPages;
using Xunit;

namespace TorteZa.Tests
{
	[Collection("App")]
	public class NavigationTests
	{
		[Fact]
		public void NavigateToRecordsTheWayBackThatNavigateBackTakes()
		{
			TestApp.Start();
			var root = TestApp.Root;
			TestApp.Run(() =>
			{
				// Emptied so that the login screen is the first entry and there is no way back.
				MenuViewModel2.StackNavigation.Clear();
				BaseViewModel.Navigation.NavigateTo(LoginViewModel.getScreen());
			});
			Assert.IsType<LoginPage>(root.Detail);
			Assert.False(MenuViewModel2.canNavigateBack());

			// The type passed second is the screen to return to.
			TestApp.Run(() => BaseViewModel.Navigation.NavigateTo(RegistrationViewModel.getScreen(), typeof(LoginViewModel)));
			Assert.IsType<RegistrationPage>(root.Detail);
			Assert.IsType<RegistrationViewModel>(ViewModelNavigation.LastModelNavigated);
			// Navigating closes the menu.
			Assert.False(root.IsPresented);

			TestApp.Run(() => MenuViewModel2.navigateBack());
			Assert.IsType<LoginPage>(root.Detail);
			Assert.False(MenuViewModel2.canNavigateBack());
		}
	}
}
