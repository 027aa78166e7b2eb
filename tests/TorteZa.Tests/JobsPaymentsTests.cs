/*
 * Drives the running app through its pages to check paying with the in-app currency: a gift sent
 * from a profile, a paid place in the active-search strip, a refusal when moderation points fall
 * short, and topping up through the web payment page or a Google Play purchase. Each test signs in
 * an account, taps buttons through TestApp, takes each result alert with TestApp.Next and answers
 * it with SetResult so the app can go on. It then checks the balance or list the app shows after
 * reloading. The helpers at the end open the menu-header pages, the "Хочу сюда" screen and radio
 * groups, and credit love directly through UserDAL when a test needs more.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using TorteZa.Views.CommonPages;
using TorteZa.Views.GiftPages;
using TorteZa.Views.PaymentPages;
using TorteZa.Views.UserListPages;
using TorteZa.Views.UserPages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xamarin.InAppBilling;
using Xunit;

namespace TorteZa.Tests
{
	/// <summary>
	/// J16 gift, J29 "Хочу сюда", J30 paying for a service, J31 topping up: as Тимур and Артём.
	/// </summary>
	[Collection("App")]
	public class JobsPaymentsTests
	{
		[Fact]
		public void GiftChosenOnAProfileIsPaidInLoveAndTheBalanceFalls()
		{
			TestApp.SignIn("timur@example.com", "timur123");
			// The balance before the gift; both the price label and the final balance check are
			// computed from it.
			var cash = TestApp.Run(() => (int)UserDAL.CurrentUser["Cash"]);

			TestApp.OpenFromMenu("Самые красивые");
			var list = TestApp.WaitForPage<SearchResultScreenPage2>().ScrollMainRegion2;
			// The list fills asynchronously, so selecting before user 1003 is in it would make
			// First throw.
			TestApp.WaitFor(() => list.Items.Any(u => u.Id == 1003));
			TestApp.Run(() => list.NotifyItemSelected(list.Items.First(u => u.Id == 1003)));
			var profile = TestApp.WaitForPage<PersonScreenPage2>();
			TestApp.Run(() => profile.btnGift.BtnImpl.SendClicked());
			var picker = TestApp.WaitForPage<GiftPickerScreenPage2>();
			TestApp.Run(() => picker.ListGifts.NotifyItemSelected(80));

			var form = TestApp.WaitForPage<GiftSendScreenPage2>();
			TestApp.Run(() =>
			{
				Assert.Equal("Мария", form.LblTitleName.Text);
				// The price label repeats the balance read at the start, so this also checks that
				// the form shows the current cash.
				Assert.StartsWith("9 лав или 450 баллов модерации  / доступно " + cash + " лав", form.LabelPriceControl.Text);
				form.EntryMessageControl.Text = "С днём рождения!";
				form.SwitchPrivateControl.IsToggled = true;
				form.CbtnSendControl.BtnImpl.SendClicked();
			});

			var payment = TestApp.WaitForPage<PaymentScreenPage2>();
			TestApp.Run(() =>
			{
				Assert.Equal("Выбранный подарок будет отображен на странице пользователя.", payment.LabelPriceControl.Text.Trim());
				// Payment in love is the preselected method, index 0 of the group whose first item
				// starts with "Лавами".
				Assert.Equal(0, Radio(payment, "Лавами").SelectedIndex);
				payment.CbtnSendGiftControl.BtnImpl.SendClicked();
			});
			// TestApp.Next hands over the next alert the app raises; SetResult(true) answers it so
			// the awaiting page code can continue.
			var alert = TestApp.Next<AlertArguments>();
			Assert.Equal("Результат", alert.Title);
			Assert.Equal("Подарок отправлен. Списано 9 лав", alert.Message);
			alert.SetResult(true);

			// OwnBalance reloads the user before reading the header, so a figure 9 lower than at
			// the start shows the server charged it; for example, 40 before gives "31 tl".
			Assert.Equal(cash - 9 + " tl", OwnBalance());
		}

		[Fact]
		public void WantHereTakesThePaymentAsShownAndPutsTheUserIntoTheStripOfHisRegion()
		{
			TestApp.SignIn("artem@example.com", "artem123");
			// The placement costs 11 love, as the alert later confirms; an account below that is
			// credited 20 first so the payment cannot be refused.
			if (TestApp.Run(() => (int)UserDAL.CurrentUser["Cash"]) < 11)
				BuyLove20();

			// The online screen's strip is checked before and after paying, so the payer's absence
			// here is the baseline.
			var page = OpenWantHere("Онлайн");
			var strip = (ActiveSearchListView)page.ScrollUpperPics;
			TestApp.WaitFor(() => strip.Items.Any(u => u.Id == 1004));
			// User 1004 being listed shows the strip has loaded, which makes the absence of 1010
			// meaningful rather than the result of an empty list.
			Assert.DoesNotContain(TestApp.Run(() => strip.Items.ToList()), u => u.Id == 1010);
			// A choice left unpaid is not kept for the next visit.
			TestApp.Run(() => Radio(page, "Показывать меня во всех регионах").SelectedIndex = 0);

			// Reopened from the search screen, to check that the selection made on the previous
			// visit was dropped.
			page = OpenWantHere("Поиск");
			TestApp.Run(() =>
			{
				// Index 1 again, not the 0 that was set and left unpaid before.
				Assert.Equal(1, Radio(page, "Показывать меня во всех регионах").SelectedIndex);
				page.CbtnSendGiftControl.BtnImpl.SendClicked();
			});
			var payment = TestApp.WaitForPage<PaymentScreenPage2>();
			// The payment page's default method is love, which the 11-love charge in the alert
			// confirms.
			TestApp.Run(() => payment.CbtnSendGiftControl.BtnImpl.SendClicked());
			var alert = TestApp.Next<AlertArguments>();
			Assert.Equal("Ваша анкета размещена в активном поиске. Списано 11 лав", alert.Message);
			alert.SetResult(true);

			strip = (ActiveSearchListView)OpenWantHere("Онлайн").ScrollUpperPics;
			// Reopened rather than reused, so the strip is loaded anew after the charge.
			TestApp.WaitFor(() => strip.Items.Any(u => u.Id == 1010));

			// Ильдар is in Казань, not in Артём's region.
			TestApp.SignIn("ildar@example.com", "ildar123");
			// Same check under an account from another region: 1004 shows the strip is loaded, and
			// 1010 must not be in it.
			strip = (ActiveSearchListView)OpenWantHere("Онлайн").ScrollUpperPics;
			TestApp.WaitFor(() => strip.Items.Any(u => u.Id == 1004));
			Assert.DoesNotContain(TestApp.Run(() => strip.Items.ToList()), u => u.Id == 1010);
		}

		[Fact]
		public void PaymentShowsTheServiceAndItsPriceAndTheServerRefusesAShortBalance()
		{
			TestApp.SignIn("artem@example.com", "artem123");
			// Moderation points read now, since the option text and the refusal both quote this
			// figure.
			var mp = TestApp.Run(() => (int)UserDAL.CurrentUser["MP"]);
			var wantHere = OpenWantHere("Поиск");
			TestApp.Run(() => wantHere.CbtnSendGiftControl.BtnImpl.SendClicked());

			var payment = TestApp.WaitForPage<PaymentScreenPage2>();
			TestApp.Run(() =>
			{
				Assert.StartsWith("Разместив свою анкету в активном поиске", payment.LabelPriceControl.Text);
				var method = Radio(payment, "Лавами");
				// The last method item states the 550 price against the current points and marks
				// it as not enough, a warning the app gives before the server is asked.
				Assert.Equal("Баллами модерации (550 из " + mp + " недостаточно!)", method.ItemsSource.Cast<string>().Last());
				Assert.NotNull(Radio(payment, "Кредитная карта"));
				// Index 1 is the moderation-points method, as the refusal text that follows
				// confirms; the send goes ahead despite the warning, so the server's refusal is
				// what gets checked.
				method.SelectedIndex = 1;
				payment.CbtnSendGiftControl.BtnImpl.SendClicked();
			});
			var alert = TestApp.Next<AlertArguments>();
			Assert.Equal("Результат", alert.Title);
			// The refusal quotes both the price and the points read at the start, which are
			// unchanged.
			Assert.Equal("Недостаточно средств: нужно 550 баллов модерации, на счёте " + mp, alert.Message);
			alert.SetResult(true);
		}

		[Fact]
		public void TopUpOpensTheCardPageAndCreditsAGooglePlayPurchaseOnce()
		{
			TestApp.SignIn("artem@example.com", "artem123");
			var cash = TestApp.Run(() => (int)UserDAL.CurrentUser["Cash"]);
			// The menu view model is taken before any navigation; its LoveBalance is watched at
			// the end for the credit.
			var menu = MenuViewModel2.getMenu();
			var page = OpenTopUp();
			// Cleared so the assertion below sees only the URI that this tap opens.
			FormsPlatform.OpenedUri = null;
			TestApp.Run(() =>
			{
				// With the card group left at its default, the second package sends the user to
				// the web payment page for 20 love.
				Radio(page, "5 лав").SelectedIndex = 1;
				page.CbtnAddMoneyControl.BtnImpl.SendClicked();
			});
			Assert.Equal("https://dating-site.example/Payment/RoboPay/20", FormsPlatform.OpenedUri?.ToString());

			TestApp.Run(() =>
			{
				// Moving the group whose first item is the card option to index 1 routes the
				// purchase through the store, which answers with an alert while "love20" is not on
				// sale.
				Radio(page, "Кредитная карта").SelectedIndex = 1;
				var package = Radio(page, "5 лав");
				// The second package is 20 love, matching both the URI above and the product id
				// "love20".
				Assert.Equal("20 лав (300 руб.)", package.ItemsSource.Cast<string>().ElementAt(1));
				package.SelectedIndex = 1;
				page.CbtnAddMoneyControl.BtnImpl.SendClicked();
			});
			var alert = TestApp.Next<AlertArguments>();
			Assert.Equal("Переход к пополнению", alert.Title);
			// With nothing on sale, the market alert comes and nothing is credited.
			Assert.Equal("Маркет недоступен", alert.Message);
			alert.SetResult(true);

			// The page opened again, so that an earlier one is left behind.
			page = OpenTopUp();
			TestApp.Run(() =>
			{
				Radio(page, "Кредитная карта").SelectedIndex = 1;
				Radio(page, "5 лав").SelectedIndex = 1;
			});
			// Put on sale only around the tap and taken off in finally, so later tests in the
			// collection again find the market unavailable.
			InAppBillingHandler.ProductsOnSale.Add("love20");
			try
			{
				TestApp.Run(() => page.CbtnAddMoneyControl.BtnImpl.SendClicked());
				// The alert is read inside try so the product is still on sale while the purchase
				// completes.
				alert = TestApp.Next<AlertArguments>();
			}
			finally
			{
				InAppBillingHandler.ProductsOnSale.Remove("love20");
			}
			Assert.Equal("Результат", alert.Title);
			Assert.Equal("Счёт успешно пополнен на 20 лав", alert.Message);
			alert.SetResult(true);

			// The menu captured at the start shows the credit; for example, 30 before gives "50
			// tl".
			TestApp.WaitFor(() => menu.LoveBalance == cash + 20 + " tl");
			// NoDialog checks that no second alert follows within its wait, so one purchase yields
			// one credit message.
			Assert.True(TestApp.NoDialog(1), "more than one alert for one purchase");
		}

		/// <summary>
		/// Taps the menu header's button bound to the command and waits for the new page it opens.
		/// </summary>
		static T FromMenuHeader<T>(Func<MenuViewModel2, System.Windows.Input.ICommand> command) where T : Page
		{
			// The menu view model holds the commands; the button is matched by its command, so its
			// label or position do not matter.
			var menu = MenuViewModel2.getMenu();
			// The page shown before the tap; without it, a page of type T already on screen would
			// end the wait at once.
			var shown = TestApp.Shown;
			TestApp.Run(() => TestApp.Find<ContentButton>(TestApp.Root.Master, b => b.BtnImpl.Command == command(menu)).BtnImpl.SendClicked());
			TestApp.WaitFor(() => TestApp.Root.Detail is T && TestApp.Root.Detail != shown);
			return (T)TestApp.Shown;
		}

		/// <summary>
		/// The top-up page, from the menu's balance button.
		/// </summary>
		static PaymentScreenPage2 OpenTopUp() => FromMenuHeader<PaymentScreenPage2>(menu => menu.TopupCommand);

		/// <summary>
		/// The online or the search screen from the menu, then its "Хочу сюда" tile.
		/// </summary>
		static WantHereScreenPage2 OpenWantHere(string menuRow)
		{
			TestApp.OpenFromMenu(menuRow);
			// The search and online screens each have their own "Хочу сюда" tile; any row other
			// than "Поиск" is taken to be the online one.
			var tile = menuRow == "Поиск" ? TestApp.WaitForPage<SearchScreenPage2>().CbtnWantHereControl : TestApp.WaitForPage<OnlineTelerikScreenPage2>().CbtnWantHereControl;
			TestApp.Run(() => tile.BtnImpl.SendClicked());
			return TestApp.WaitForPage<WantHereScreenPage2>();
		}

		/// <summary>
		/// Credits 20 лав to the signed-in user as a Google Play purchase of "love20" ends.
		/// </summary>
		static void BuyLove20()
		{
			// A new order id on each call, so the server does not treat it as a repeat of an
			// earlier order.
			var order = "order-" + Guid.NewGuid();
			var reply = new TaskCompletionSource<string>();
			// The code sent with the order is computed from the product and order id in the form
			// the server checks; reply.SetResult receives the server's answer text.
			UserDAL.TopupLoveAsync(reply.SetResult, "love20", order, Util.SCrc("TOPUP_SALT_PREFIX_love20-TOPUP_SALT_MIDDLE" + order + "TOPUP_SALT_SUFFIX"));
			// Task.Result blocks until UserDAL calls back.
			Assert.Contains("успешно пополнен", reply.Task.Result);
		}

		/// <summary>
		/// The radio group of the page whose first item starts with the given text.
		/// </summary>
		static XLabs.Forms.Controls.BindableRadioGroup Radio(Page page, string firstItem) =>
			TestApp.Find<XLabs.Forms.Controls.BindableRadioGroup>(page, group => group.ItemsSource.Cast<string>().First().StartsWith(firstItem));

		/// <summary>
		/// Opens the own profile from the menu header, which reloads the user, and returns the
		/// balance the header shows.
		/// </summary>
		static string OwnBalance()
		{
			// The opened page itself is not needed; opening it is what refreshes the balance.
			FromMenuHeader<MyScreenPage2>(menu => menu.QuestionnaireCommand);
			return TestApp.Run(() => MenuViewModel2.getMenu().LoveBalance);
		}
	}
}
