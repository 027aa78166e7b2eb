using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorteZa.DAL;
using TorteZa.Models;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views;
using Xamarin.Forms;

namespace TorteZa.ViewModels
{
	/// <summary>
	/// Switches the Detail of the root page and shows the app's dialogs on the page shown. Every
	/// call returns at once; from a background thread the work is posted to the main thread.
	/// </summary>
	public class ViewModelNavigation
	{
		private readonly MasterDetailPage root;

		public ViewModelNavigation(MasterDetailPage root)
		{
			this.root = root;
		}

		/// <summary>
		/// The view model shown last; RunPage records its type as the way back.
		/// </summary>
		public static BaseViewModel LastModelNavigated { get; private set; }

		private Page ShownPage
		{
			get { return root.Detail ?? root; }
		}

		/// <summary>
		/// Shows the view model's page in place of the current one and closes the menu. A non-null
		/// returnViewModelType is pushed on the back history with returnParameter, which is
		/// passed to that type's getScreen when the user goes back.
		/// </summary>
		public void NavigateTo(BaseViewModel viewModel, Type returnViewModelType = null, object returnParameter = null)
		{
			OnMainThread(() =>
			{
				Page page = ViewFactory.CreatePage(root, viewModel);
				if (returnViewModelType != null)
				{
					MenuViewModel2.pushToNavigationStack(new KeyValuePair<Type, object>(returnViewModelType, returnParameter));
				}
				root.Detail = page;
				bool signedIn = UserDAL.GetLoginTicket() != null;
				// RootPage gives the menu only to a user signed in at start; it is handed on once
				// somebody signs in.
				if (signedIn && root is RootPage rootPage && root.Master != rootPage.menuPage)
				{
					root.Master = rootPage.menuPage;
				}
				root.IsPresented = false;
				LastModelNavigated = viewModel;
				// As RootPage does, the menu's refresh is for a signed-in user only.
				if (signedIn)
				{
					MenuViewModel2.getMenu().handleHighlight(viewModel);
				}
			});
		}

		public void ShowMenu()
		{
			OnMainThread(() => root.IsPresented = true);
		}

		public void HideMenu()
		{
			OnMainThread(() => root.IsPresented = false);
		}

		public void MessageBox(string title, string message)
		{
			OnMainThread(() => ShownPage.DisplayAlert(title, message, "OK"));
		}

		/// <summary>
		/// Shows the text in an alert without a title; the callers pass error and state texts,
		/// the failed sign-in message among them.
		/// </summary>
		public void MyDebug(string message)
		{
			MessageBox(null, message);
		}

		/// <summary>
		/// Asks with two buttons and passes the label of the one pressed to the callback.
		/// </summary>
		public void MyQuestion(Action<string> callback, string title, string button1, string button2)
		{
			OnMainThread(async () =>
			{
				bool first = await ShownPage.DisplayAlert(title, null, button1, button2);
				callback?.Invoke(first ? button1 : button2);
			});
		}

		/// <summary>
		/// The callback gets the text of the chosen button, or null when the sheet is dismissed.
		/// </summary>
		public void MyDisplayActionSheet(Action<string> callback, string title, string cancel, string destruction = null, params string[] buttons)
		{
			OnMainThread(async () =>
			{
				string result = await ShownPage.DisplayActionSheet(title, cancel, destruction, buttons);
				callback?.Invoke(result);
			});
		}

		/// <summary>
		/// Lets the user pick country, region and city in turn; each choice goes through the
		/// model's selected-index setters, which rebuild the lists of the next level. Cancelling
		/// keeps what was chosen so far.
		/// </summary>
		public void MySelectLocation(SearchScreenViewModel model)
		{
			OnMainThread(async () =>
			{
				int index = await SelectIndex("Выберите страну", model.CountrySelector);
				if (index < 0)
					return;
				model.SelectedCountryIndex = index;

				index = await SelectIndex("Выберите регион", model.RegionSelector);
				if (index < 0)
					return;
				model.SelectedRegionIndex = index;

				index = await SelectIndex("Выберите город", model.CitySelector);
				if (index < 0)
					return;
				model.SelectedCityIndex = index;
			});
		}

		/// <summary>
		/// Offers the choices with the user's current answer marked by "✓ "; the plain choice
		/// text is written to the property.
		/// </summary>
		public void MySelectRadio(UserV1 user, List<string> choices, string bindablePropertyName, string title)
		{
			OnMainThread(async () =>
			{
				string current = user.GetProperty(bindablePropertyName);
				int index = await SelectIndex(title, choices.Select(x => x == current ? "✓ " + x : x).ToList());
				if (index >= 0)
					user.SetProperty(bindablePropertyName, choices[index]);
			});
		}

		/// <summary>
		/// Index of the chosen item, or -1 when the sheet is cancelled.
		/// </summary>
		private async Task<int> SelectIndex(string title, IList<string> items)
		{
			string[] buttons = items.ToArray();
			string result = await ShownPage.DisplayActionSheet(title, "Отмена", null, buttons);
			return Array.IndexOf(buttons, result);
		}

		private static void OnMainThread(Action action)
		{
			if (Device.IsInvokeRequired)
				Device.BeginInvokeOnMainThread(action);
			else
				action();
		}
	}
}
