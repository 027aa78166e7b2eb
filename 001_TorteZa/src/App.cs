/*
 * Builds the application's root page and holds the process-wide database handle. The constructor
 * runs GetMainPage, which fills ViewFactory's view-model-to-page table before RootPage supplies
 * the first page, so registration comes before any page is created. The connection and its
 * TorteZaDatabase wrapper are static and shared by all code. Database stays null until
 * SetDatabaseConnection is called. The lifecycle overrides only pass through to the base class.
 */
namespace TorteZa
{
	using System;


	using SQLite;

	using TorteZa.Data;
	using TorteZa.Views;
	using TorteZa.Views.ChatPages;
	using TorteZa.Views.CommonPages;
	using TorteZa.Views.GiftPages;
	using TorteZa.Views.PaymentPages;
	using TorteZa.Views.UserListPages;
	using TorteZa.Views.UserPages;
	using Syncfusion.SfAutoComplete.XForms;
	using Xamarin.Forms;

	public class App : Xamarin.Forms.Application
	{
		private static SQLiteConnection conn;

		/// <summary>
		/// Starting with an empty handler lets the event be invoked with no subscribers without
		/// throwing a null reference.
		/// </summary>
		public event Action ShouldTakePicture = () => { };

		private readonly Image image = new Image();

		public App()
		{
			this.MainPage = this.GetMainPage();
		}

		public static TorteZaDatabase Database { get; private set; }

		/// <summary>
		/// Replaces both the connection and the database wrapper on every call; an earlier
		/// TorteZaDatabase instance stays bound to the old connection.
		/// </summary>
		public static void SetDatabaseConnection(SQLiteConnection connection)
		{
			conn = connection;
			Database = new TorteZaDatabase(conn);
		}

		/// <summary>
		/// ViewFactory keys its table by view-model type, so each call overwrites any earlier entry
		/// for that view model, and one page type can serve several view models.
		/// </summary>
		private static void RegisterTypes()
		{
			ViewFactory.Register<RecomendationScreenPage2, TorteZa.ViewModels.UserPagePages.RecomendationScreenViewModel>();
			ViewFactory.Register<SearchScreenPage2, TorteZa.ViewModels.CommonPages.SearchScreenViewModel>();
			ViewFactory.Register<MenuPage2, TorteZa.ViewModels.CommonPages.MenuViewModel2>();
			ViewFactory.Register<LoginPage, TorteZa.ViewModels.CommonPages.LoginViewModel>();
			ViewFactory.Register<RegistrationPage, TorteZa.ViewModels.CommonPages.RegistrationViewModel>();
			ViewFactory.Register<OnlineTelerikScreenPage2, TorteZa.ViewModels.UserListPages.OnlineTelerikScreenViewModel>();
			ViewFactory.Register<ChatTelerikScreenPage2, TorteZa.ViewModels.ChatPages.ChatTelerikScreenViewModel>();
      ViewFactory.Register<NotificationsScreenPage2, TorteZa.ViewModels.CommonPages.NotificationsListViewModel>();
			ViewFactory.Register<ChatsTelerikScreenPage2, TorteZa.ViewModels.ChatPages.ChatsTelerikScreenViewModel>();
			ViewFactory.Register<UploadScreenPage, TorteZa.ViewModels.CommonPages.UploadScreenViewModel>();
			ViewFactory.Register<PaymentsPage, TorteZa.ViewModels.PaymentPages.PaymentsViewModel>();
			ViewFactory.Register<PersonScreenPage2, TorteZa.ViewModels.UserPagePages.PersonScreenViewModel>();
			ViewFactory.Register<PhotosScreenPage, TorteZa.ViewModels.CommonPages.PhotosScreenViewModel>();
			ViewFactory.Register<SearchResultScreenPage2, TorteZa.ViewModels.UserListPages.SearchResultScreenViewModel>();
			// Seven view models share SearchResultScreenPage2. ViewFactory caches each instance
			// under the page name plus the view model's Title, so these view models get separate
			// pages only if their titles differ.
			ViewFactory.Register<SearchResultScreenPage2, TorteZa.ViewModels.UserListPages.MostBeautifulScreenViewModel>();
			ViewFactory.Register<SearchResultScreenPage2, TorteZa.ViewModels.UserListPages.MostPopularScreenViewModel>();
			ViewFactory.Register<SearchResultScreenPage2, TorteZa.ViewModels.UserListPages.FavoritesScreenViewModel>();
			ViewFactory.Register<SearchResultScreenPage2, TorteZa.ViewModels.UserListPages.IntersectionsScreenViewModel>();
			ViewFactory.Register<SearchResultScreenPage2, TorteZa.ViewModels.UserListPages.VisitorsScreenViewModel>();
			ViewFactory.Register<SearchResultScreenPage2, TorteZa.ViewModels.UserListPages.SeenScreenViewModel>();
			ViewFactory.Register<MyScreenPage2, TorteZa.ViewModels.UserPagePages.MyScreenViewModel>();
			ViewFactory.Register<GiftPickerScreenPage2, TorteZa.ViewModels.GiftPages.GiftPickerScreenViewModel>();
			ViewFactory.Register<GiftSendScreenPage2, TorteZa.ViewModels.GiftPages.GiftSendScreenViewModel>();
			ViewFactory.Register<ComplainScreenPage2, TorteZa.ViewModels.CommonPages.ComplainScreenViewModel>();
			ViewFactory.Register<PaymentScreenPage2, TorteZa.ViewModels.PaymentPages.PaymentScreenViewModel>();
			ViewFactory.Register<WantHereScreenPage2, TorteZa.ViewModels.CommonPages.WantHereScreenViewModel>();
			ViewFactory.Register<PhotoCommentsTelerikScreenPage2, TorteZa.ViewModels.CommonPages.PhotoCommentsTelerikScreenViewModel>();
		}

		public Page GetMainPage()
		{
			// Registration runs again on each call, but it rewrites the same keys, so repeating it
			// leaves the table unchanged.
			RegisterTypes();
			return RootPage.getPage();
		}

		public void ShowImage(string filepath)
		{
			this.image.Source = ImageSource.FromFile(filepath);
		}

		protected override void OnResume()
		{
			base.OnResume();
		}

		protected override void OnSleep()
		{
			base.OnSleep();
		}

		protected override void OnStart()
		{
			base.OnStart();
		}
	}
}
