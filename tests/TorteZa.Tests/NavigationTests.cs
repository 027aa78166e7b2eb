using TorteZa.ViewModels;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views;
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
			var main = TestApp.Start();
			var root = TestApp.Root;
			Assert.IsType<LoginPage>(root.Detail);

			main.Run(() => BaseViewModel.Navigation.NavigateTo(RegistrationViewModel.getScreen(), typeof(LoginViewModel)));
			Assert.IsType<RegistrationPage>(root.Detail);
			Assert.IsType<RegistrationViewModel>(ViewModelNavigation.LastModelNavigated);
			Assert.False(root.IsPresented);

			main.Run(() => MenuViewModel2.navigateBack());
			Assert.IsType<LoginPage>(root.Detail);
			Assert.False(MenuViewModel2.canNavigateBack());
		}
	}
}
