/*
 * Drives a screen that shows recommended profiles one at a time, from a list fetched from the
 * server. A single shared instance comes from getScreen. Its first call builds the instance and
 * requests the list, and later calls go through reparent, which reloads the list. A reply is
 * parsed into UserV1 objects and assigned to Contents on the main thread. From there SelectedIndex
 * requests that profile's photos and sets CurrentDateScreenUser, which announces every derived
 * property, raises TitleChanged and CurrentChanged, and refreshes the Prev and Next commands. Like
 * and skip send a verdict and advance, fetching another batch to append when the last profile is
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.Data;
using TorteZa.Helpers;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.ChatPages;
using TorteZa.ViewModels.CommonPages;
using TorteZa.ViewModels.GiftPages;
using TorteZa.ViewModels.UserListPages;
using Xamarin.Forms;
using TorteZa.Interfaces;
using TorteZa.Global.Location;

namespace TorteZa.ViewModels.UserPagePages
{
	/// <summary>
	/// Most members read Contents[SelectedIndex] or CurrentDateScreenUser on each access instead of
	/// keeping copies. That is why one change of the current profile must re-announce all of them.
	/// </summary>
	public class RecomendationScreenViewModel : BaseViewModel, IPhotosCarouselContainer, IPageTitleNameAndCityViewModel, IDateFormContainer,IFavoriteContainer
	{


		/// <summary>
		/// The constructor is private, so getScreen is the only way in. It records the user the
		/// list belongs to, so reparent can later notice a different login. Each CanExecute
		/// delegate reads a CanRun property, but only Prev and Next are re-queried, through
		/// ChangeCanExecute.
		/// </summary>
		private RecomendationScreenViewModel()
		{
			OwnerUserId = UserDAL.CurrentUserId;

			_menuCommand  = new Command(      RunMenu,       () => CanRunMenu);       
			_linkCommand  = new Command(      RunLink,       () => CanRunLink);       
			_likeCommand  = new Command(      RunLike,       () => CanRunLike);      
			_photosCommand  = new Command(    RunPhotos,     () => CanRunPhotos);     
			_actionLikeCommand  = new Command(RunActionLike, () => CanRunActionLike); 
			_actionNextCommand  = new Command(RunActionNext, () => CanRunActionNext); 
			_chatCommand  = new Command(      RunChat,       () => CanRunChat);       
			_giftCommand  = new Command(      RunGift,       () => CanRunGift);       
			_prevCommand  = new Command(      RunPrev,       () => CanRunPrev);       
			_nextCommand  = new Command(      RunNext,       () => CanRunNext);  
			// Complain, favorite and ban can always execute; their handlers guard themselves where
			// needed.
			_complainCommand = new Command(      RunComplain,       () => true);
			FavoriteCommand =  new Command(RunAddRemoveFavorites,()=>true);
			BanCommand =  new Command(RunAddRemoveBlackList,()=>true);
		}

		public ICommand ActionLikeCommand
		{
			get { return _actionLikeCommand; }
			set
			{
				if (_actionLikeCommand == value)
					return;
				_actionLikeCommand = value;
				OnPropertyChanged("ActionLikeCommand");
			}
		}

		public ICommand ActionNextCommand
		{
			get { return _actionNextCommand; }
			set
			{
				if (_actionNextCommand == value)
					return;
				_actionNextCommand = value;
				OnPropertyChanged("ActionNextCommand");
			}
		}

		public bool CanRunActionLike
		{
			get { return true; }
		}

		public bool CanRunActionNext
		{
			get { return true; }
		}

		public bool CanRunChat
		{
			get { return true; }
		}

		public bool CanRunGift
		{
			get { return true; }
		}

		public bool CanRunLike
		{
			get { return true; }
		}

		public bool CanRunLink
		{
			get { return true; }
		}

		public bool CanRunMenu
		{
			get { return true; }
		}

		/// <summary>
		/// With 3 profiles and index 2, 2 &lt; 2 is false and Next is disabled. With an empty list
		/// and index -1, -1 &lt; -1 is also false.
		/// </summary>
		public bool CanRunNext
		{
			get { return (_selectedIndex < _contents.Count - 1);}
		}

		public bool CanRunPhotos
		{
			get { return true; }
		}

		/// <summary>
		/// Index 0 or the unselected -1 both disable Prev.
		/// </summary>
		public bool CanRunPrev
		{
			get { return (_selectedIndex > 0); }
		}

		public ICommand ChatCommand
		{
			get { return _chatCommand; }
			set
			{
				if (_chatCommand == value)
					return;
				_chatCommand = value;
				OnPropertyChanged("ChatCommand");
			}
		}

		public ICommand ComplainCommand
		{
			get { return _complainCommand; }
			set
			{
				if (_complainCommand == value)
					return;
				_complainCommand = value;
				OnPropertyChanged("ComplainCommand");
			}
		}
		/// <summary>
		/// The setter has no equality check, so every assignment re-selects index 0 and requests
		/// photos again, even for the same list. A null or empty value takes the else branch.
		/// </summary>
		public List<UserV1> Contents
		{
			get { return _contents; }
			set
			{
				_contents = value;
				if (_contents != null && _contents.Count > 0)
				{
					// Assigning SelectedIndex starts the photo request for the first profile and
					// makes it current; an empty list leaves no profile current, so the page shows
					// "Нет новых рекомендаций".
					SelectedIndex = 0;
				}
				else
				{
					// A blank user replaces the current one so bound fields stop showing the
					// previous profile's data.
					CurrentDateScreenUser = new UserV1();
				}
				OnPropertyChanged("Contents");
			}
		}
		/// <summary>
		/// The large image is used only when the index is in range, the entry has an image, and
		/// that image is not the gender-specific no-photo path. Every other case falls back to the
		/// no-photo path for gender false.
		/// </summary>
		public Uri CurImgFilePath
		{
			get
			{
				if (SelectedIndex >= 0 && SelectedIndex < Contents.Count && !string.IsNullOrEmpty(Contents [SelectedIndex].Image)) {
					var user = Contents [SelectedIndex];
					var noimg = Constant.ImagePathNoPhoto (user.Gender);
					if (noimg != user.Image) {
						return new Uri (ImageHelper.GetImageUri690 (Contents [SelectedIndex].Image));
					}
				}
				return new Uri(Constant.ImagePathNoPhoto (false));
			}
		}

		/// <summary>
		/// Yields, for example, "Anna, 25 " with a trailing space. It gives the fixed
		/// no-recommendations text when nothing is selected or the list is empty.
		/// </summary>
		public string CurName
		{
			get
			{
				if (SelectedIndex >= 0 && Contents != null && Contents.Count > 0)
				{
					return Contents[SelectedIndex].Name + ", " + Contents[SelectedIndex].Age + " ";
				}
				else
				{
					return "Нет новых рекомендаций";
				}
			}
		}

		/// <summary>
		/// The getter lazily picks the first profile when there is no current user or its Id is 0.
		/// It writes _selectedIndex directly, so no photo request starts. On an empty list it
		/// returns a new blank user without storing it, so each read gets a fresh instance.
		/// </summary>
		public UserV1 CurrentDateScreenUser
		{
			get
			{
				if (_currentDateScreenUser == null || _currentDateScreenUser.Id == 0) {
					_selectedIndex = 0;
					if (Contents == null || Contents.Count == 0) {
						return new UserV1 ();
					}
					_currentDateScreenUser = Contents [SelectedIndex];
					OnPropertyChanged ("DatingFormUrl");
					OnPropertyChanged ("CurName");
					OnPropertyChanged ("CanRunPrev");
					OnPropertyChanged ("CanRunNext");
					OnPropertyChanged ("CurImgFilePath");
					OnPropertyChanged ("IsOnline");
					OnPropertyChanged ("CurrentDateScreenUser");
					OnPropertyChanged ("TitleName");
					OnPropertyChanged ("TitleCity");
					OnPropertyChanged ("IsFavorite");
					OnPropertyChanged ("IsBanned");
					if (TitleChanged != null) {
						TitleChanged (null, EventArgs.Empty);
					}
					if (CurrentChanged != null) {
						CurrentChanged (_currentDateScreenUser, EventArgs.Empty);
					}
					((Command)PrevCommand).ChangeCanExecute ();
					((Command)NextCommand).ChangeCanExecute ();
				}
				// The getter raises the same notifications as the setter, so the page refreshes
				// whichever path chose the profile.
				return _currentDateScreenUser;
			}
			// Reference equality decides the early return, so reassigning the same UserV1 object
			// announces nothing. PrevCommand and NextCommand must hold Command instances, since
			// both paths cast them.
			set
			{
				if (_currentDateScreenUser == value)
					return;
				_currentDateScreenUser = value;
				OnPropertyChanged("DatingFormUrl");
				OnPropertyChanged("CurName");
				OnPropertyChanged("CanRunPrev");
				OnPropertyChanged("CanRunNext");
				OnPropertyChanged("CurImgFilePath");
				OnPropertyChanged("IsOnline");
				OnPropertyChanged("CurrentDateScreenUser");
				OnPropertyChanged("TitleName");
				OnPropertyChanged("TitleCity");
				OnPropertyChanged ("IsFavorite");
				OnPropertyChanged ("IsBanned");
				if (TitleChanged != null) {
					TitleChanged (null, EventArgs.Empty);
				}
				if (CurrentChanged != null) {
					// CurrentChanged passes the new profile as its sender.
					CurrentChanged (_currentDateScreenUser, EventArgs.Empty);
				}
				((Command)PrevCommand).ChangeCanExecute ();
				((Command)NextCommand).ChangeCanExecute ();
			}
		}

		/// <summary>
		/// Gives a profile form address only for a selected entry whose Id is positive; otherwise
		/// it gives null, so there is nothing to load.
		/// </summary>
		public Uri DatingFormUrl
		{
			get
			{
				if (SelectedIndex >= 0 && SelectedIndex < Contents.Count && Contents[SelectedIndex].Id > 0)
				{
					return new Uri("https://dating.example/Profile/datingformmobile/" + Contents[SelectedIndex].Id);
				}
				else
				{
					return null;
				}
			}
		}

		public ICommand GiftCommand
		{
			get { return _giftCommand; }
			set
			{
				if (_giftCommand == value)
					return;
				_giftCommand = value;
				OnPropertyChanged("GiftCommand");
			}
		}

		/// <summary>
		/// The ban and favorite calls read this at the moment they are issued.
		/// </summary>
		public int Id
		{
			get { return CurrentDateScreenUser.Id; }
		}

		public bool IsShowLike
		{
			get
			{
				return _isShowLike;
			}
			set
			{
				_isShowLike = value;
				OnPropertyChanged("IsShowLike");
			}
		}

		public ICommand LikeCommand
		{
			get { return _likeCommand; }
			set
			{
				if (_likeCommand == value)
					return;
				_likeCommand = value;
				OnPropertyChanged("LikeCommand");
			}
		}

		public ICommand LinkCommand
		{
			get { return _linkCommand; }
			set
			{
				if (_linkCommand == value)
					return;
				_linkCommand = value;
				OnPropertyChanged("LinkCommand");
			}
		}

		public ICommand MenuCommand
		{
			get { return _menuCommand; }
			set
			{
				if (_menuCommand == value)
					return;
				_menuCommand = value;
				OnPropertyChanged("MenuCommand");
			}
		}

		public ICommand NextCommand
		{
			get { return _nextCommand; }
			set
			{
				if (_nextCommand == value)
					return;
				_nextCommand = value;
				OnPropertyChanged("NextCommand");
			}
		}

		public ICommand PhotosCommand
		{
			get { return _photosCommand; }
			set
			{
				if (_photosCommand == value)
					return;
				_photosCommand = value;
				OnPropertyChanged("PhotosCommand");
			}
		}

		/// <summary>
		/// A PhotoCount of 5 gives "5 фото". A count of zero or no selection gives an empty string.
		/// </summary>
		public string PhotosText
		{
			get
			{
				if (SelectedIndex >= 0 && Contents.Count > 0 && Contents[SelectedIndex].PhotoCount > 0)
				{
					return Contents[SelectedIndex].PhotoCount + " фото";
				}
				else
				{
					return "";
				}
			}
		}

		public ICommand PrevCommand
		{
			get { return _prevCommand; }
			set
			{
				if (_prevCommand == value)
					return;
				_prevCommand = value;
				OnPropertyChanged("PrevCommand");
			}
		}

		/// <summary>
		/// The photo request goes out before the current profile changes, and its reply is applied
		/// later on the main thread. Callers pass an index inside the list, because the last step
		/// indexes it unconditionally.
		/// </summary>
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				_selectedIndex = value;
				if (_selectedIndex >= 0 && _selectedIndex < _contents.Count)
				{
					PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, _contents[_selectedIndex].Id);
				}
				CurrentDateScreenUser = _contents[_selectedIndex];
			}
		}

		// pattern singleton
		public static RecomendationScreenViewModel getScreen()
		{
			// Only the first call creates the instance and issues the initial request. Every later
			// call goes through reparent.
			if (dvm == null)
			{
				dvm = new RecomendationScreenViewModel();
				// Запрашиваем список
				UserDAL.GetRecomendedUsersAsync(ReloadRecomendedUsersCallback, UserDAL.CurrentUserId, 0, 0, 0, 0);
			}
			else
			{
				dvm.reparent();
			}
			// This is cleared on every call, so screens opened from here receive null as their
			// return parameter unless it is set afterwards.
			GetScreenParameter = null;
			return dvm;
		}

		/// <summary>
		/// The JSON array is parsed on the callback's thread, and the result is assigned through
		/// the shared instance on the main thread. Unlike GetRecomendedUsersCallback, it replaces
		/// the whole list, and an empty array leads to the blank-profile branch of Contents.
		/// </summary>
		private static void ReloadRecomendedUsersCallback(string callbackResult)
		{
			var list = new List<UserV1>();
			var json = JArray.Parse(callbackResult);
			if (json.Count > 0)
			{
				for (var i = 0; i < json.Count; i++)
				{
					list.Add(new UserV1((JObject)json[i]));
				}
			}
			Device.BeginInvokeOnMainThread(() =>
				{
					dvm.Contents = list;
				});
		}

		public override void UpdatePage()
		{
			base.UpdatePage();
		}

		/// <summary>
		/// Appends a batch to the existing list in place, so no Contents notification is raised.
		/// With index 9 of 10 and 10 more arriving, the index stays 9 and RunNext later moves to
		/// 10. An index of -1, as left by reparent, becomes 0, and that first profile is reported
		/// as viewed.
		/// </summary>
		public void GetRecomendedUsersCallback(string callbackResult)
		{
			var json = JArray.Parse(callbackResult);
			// The reply comes on another thread; the list and the selection that the page binds
			// change on the main thread.
			Device.BeginInvokeOnMainThread(() =>
				{
					if (json.Count > 0)
					{
						for (var i = 0; i < json.Count; i++)
						{
							_contents.Add(new UserV1((JObject)json[i]));
						}

						if (SelectedIndex < 0 || SelectedIndex >= Contents.Count)
						{
							SelectedIndex = 0;
							// первый просмотр анкеты, не выводим никаких ошибок если плохо прошло.
							UserDAL.ViewUserAsync ((callbackResult2) => {
							}, Contents [SelectedIndex].Id);
						}
					}

					// обновляем страницу
					if (Contents.Count > 0)
					{
						// This reassigns the current entry. It does nothing when that is already
						// the same object.
						CurrentDateScreenUser = Contents[SelectedIndex];
					}
				});
		}

		/// <summary>
		/// SetItems is sent before any parsing, from the callback's thread. Each array item becomes
		/// a Photo built from its full-size URL, id and comment count.
		/// </summary>
		public void GetUserPhotosCallback(string callbackResult)
		{
			MessagingCenter.Send<RecomendationScreenViewModel>(this, "SetItems");
			var photos = new List<Photo>();

			var json = JArray.Parse(callbackResult);
			if (json.Count > 0) {
				foreach (var item in json) {
					var path = (string)item ["FullSizeUrl"];
					var id = (string)item ["id"];
					var comments = (string)item ["commentCount"];

					photos.Add (new Photo(){ Id = id, Url = new Uri(path), CommentCount = comments});
				}
			}

			// With no photos a single placeholder is added for the current user's gender, so
			// Photos is never empty after a reply and RunPhotos still opens.
			if (photos.Count == 0) {
				photos.Add (new Photo(){ Id = "", Path = Constant.ImagePathNoPhotoBig(User.Gender), CommentCount = "" });
			}

			Device.BeginInvokeOnMainThread(() => {
				Photos = photos;
				OnPropertyChanged("PhotosText");
				OnPropertyChanged("CanRunPhotos");
				((Command)PhotosCommand).ChangeCanExecute();
				OnPropertyChanged("PhotosCommand");
			});
		}

		/// <summary>
		/// Acts only on a selected profile with a positive Id. It sends a true verdict and ignores
		/// the server's reply.
		/// </summary>
		public void RunActionLike()
		{
			if (SelectedIndex >= 0 && SelectedIndex < Contents.Count && Contents[SelectedIndex].Id > 0)
			{
				UserDAL.ViewUserDatingAsync((callbackResult) =>
					{
					}, Contents[SelectedIndex].Id, (true));
				if (SelectedIndex == Contents.Count - 1)
				{
					// On the last profile the next batch is fetched first and RunNext runs on the
					// main thread after the batch is added there; calling RunNext here would do
					// nothing, since there is no next item yet.
					UserDAL.GetRecomendedUsersAsync((string callbackResult) =>
						{
							GetRecomendedUsersCallback(callbackResult);
							Device.BeginInvokeOnMainThread(RunNext);
						}, UserDAL.CurrentUserId, 0, 0, 0, 0);
				}
				else
				{
					RunNext();
				}
			}
		}

		/// <summary>
		/// Same flow as RunActionLike, but the verdict sent is false.
		/// </summary>
		public void RunActionNext()
		{
			if (SelectedIndex >= 0 && SelectedIndex < Contents.Count && Contents[SelectedIndex].Id > 0)
			{
				UserDAL.ViewUserDatingAsync((callbackResult) =>
					{
					}, Contents[SelectedIndex].Id, (false));
				if (SelectedIndex == Contents.Count - 1)
				{
					UserDAL.GetRecomendedUsersAsync((string callbackResult) =>
						{
							GetRecomendedUsersCallback(callbackResult);
							Device.BeginInvokeOnMainThread(RunNext);
						}, UserDAL.CurrentUserId, 0, 0, 0, 0);
				}
				else
				{
					RunNext();
				}
			}
		}

		public void RunChat()
		{
			// With no profile shown (none loaded yet, or none left) there is no one to write to.
			if (SelectedIndex < 0 || SelectedIndex >= Contents.Count)
				return;
			// The chat is built from the list entry with the small image and the last visit date.
			// The return parameter carries GetScreenParameter back.
			var chat = new Chat(Contents[SelectedIndex].Id.ToString(), Contents[SelectedIndex].Name + ", " + Contents[SelectedIndex].Age, ImageHelper.GetImageUri160(Contents[SelectedIndex].Image), Contents[SelectedIndex].LastVisitDate, Contents[SelectedIndex].Gender);
			var returnScreenParameter = GetScreenParameter;
			Navigation.NavigateTo(ChatTelerikScreenViewModel.getScreen(chat), this.GetType(), returnScreenParameter);
		}

		public void RunComplain()
		{				
			// Taps are ignored while the menu animation runs.
			if (MenuViewModel2.IsAnimationInProgress)
				return;
			var returnScreenParameter = GetScreenParameter;
			// This passes CurrentDateScreenUser, which may be a blank user when the list is empty.
			Navigation.NavigateTo(ComplainScreenViewModel.getScreen(CurrentDateScreenUser), this.GetType(), returnScreenParameter);
		}

		public void RunGift()
		{				
			if (MenuViewModel2.IsAnimationInProgress || SelectedIndex < 0 || SelectedIndex >= Contents.Count)
				return;
			var returnScreenParameter = GetScreenParameter;
			// The gift screen receives a reduced copy of the profile: Id, name and the small image
			// only.
			var user = new UserV1 { Id = Contents[SelectedIndex].Id, Name = Contents[SelectedIndex].Name, Image = ImageHelper.GetImageUri160(Contents[SelectedIndex].Image) };
			Navigation.NavigateTo(GiftPickerScreenViewModel.getScreen(user), this.GetType(), returnScreenParameter);
		}

		public void RunLike()
		{
		}

		public void RunLink()
		{
			// тест для логов
			var item = TorteZaDatabase.GetItem (DBCacheItem.GetKey ("cik-ticket", "dct", false));
			// Writes a cached database entry to the debug log; the screen itself does not change.
			Navigation.MyDebug ("" + item);
		}

		public void RunMenu()
		{
			Navigation.ShowMenu();
			// The message carries an empty StringBuilder as its argument.
			MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
		}

		/// <summary>
		/// Moves forward only when a next profile exists and reports the new one as viewed,
		/// ignoring the reply. NextWasRun is sent even when nothing moves; with 3 items at index 2
		/// only the message goes out.
		/// </summary>
		public void RunNext()
		{	
			if (SelectedIndex < _contents.Count - 1)
			{
				this.SelectedIndex = this.SelectedIndex + 1;
				// первый просмотр анкеты в списке
				UserDAL.ViewUserAsync ((callbackResult) => {
				}, Contents [SelectedIndex].Id);	
			}
			MessagingCenter.Send(this, "NextWasRun", new StringBuilder());
		}

		/// <summary>
		/// Moves back without reporting a view. PrevWasRun is sent even at index 0.
		/// </summary>
		public void RunPrev()
		{
			if (SelectedIndex > 0)
			{
				this.SelectedIndex = this.SelectedIndex - 1;
			}
			MessagingCenter.Send(this, "PrevWasRun", new StringBuilder());
		}

		private void reparent()
		{
			// Если сменился пользователь, то загружаем заново список
			if (OwnerUserId != UserDAL.CurrentUserId)
			{
				// The index is reset directly, bypassing the setter, because the cleared list has
				// no entry to select. The page is not notified until the new list arrives.
				_selectedIndex = -1;
				_contents.Clear();
				OwnerUserId = UserDAL.CurrentUserId;
				// Ids of zero or below mean no one is logged in, so nothing is requested.
				if (UserDAL.CurrentUserId > 0)
				{
					// Запрашиваем список
					UserDAL.GetRecomendedUsersAsync(ReloadRecomendedUsersCallback, UserDAL.CurrentUserId, 0, 0, 0, 0);
				}
				else
				{
					Navigation.MyDebug ("Not logged in: " + UserDAL.CurrentUserId);
				}
			}
			else
			{
				// For the same user the full list is still re-requested, and its reply replaces
				// the list and selects index 0 again.
				UserDAL.GetRecomendedUsersAsync(ReloadRecomendedUsersCallback, UserDAL.CurrentUserId, 0, 0, 0, 0);
			}
		}

		#region IDateFormContainer implementation

		/// <summary>
		/// This is an alias of CurrentDateScreenUser, so setting it triggers the same
		/// notifications.
		/// </summary>
		public UserV1 User
		{
			get
			{
				return CurrentDateScreenUser;
			}
			set
			{
				CurrentDateScreenUser = value;
			}
		}

		#endregion


		#region IFavoriteContainer implementation

		public Command BanCommand { get; set; }
		public Command FavoriteCommand { get; set; }


		/// <summary>
		/// The flag lives on the current UserV1 object itself, so it stays with that entry in
		/// Contents.
		/// </summary>
		public bool IsBanned
		{
			get
			{
				return CurrentDateScreenUser.IsBanned;
			}
			set
			{
				CurrentDateScreenUser.IsBanned = value;
				OnPropertyChanged("IsBanned");
			}
		}

		public bool IsFavorite
		{
			get
			{
				return CurrentDateScreenUser.IsFavorite;
			}
			set
			{
				CurrentDateScreenUser.IsFavorite = value;
				OnPropertyChanged("IsFavorite");
			}
		}

		/// <summary>
		/// Chooses unban or ban from the current flag. The flag flips only when the reply text
		/// contains the expected marker. The text property is announced either way.
		/// </summary>
		public void RunAddRemoveBlackList()
		{
			if (IsBanned) {
				UserDAL.UnbanUserAsync ((callbackResult) => {
					if (callbackResult.Contains("Разбанен")) {
						IsBanned = false;
					}
					OnPropertyChanged ("AddRemoveBlackListText");
				}, (Id));
			}
			else {
				UserDAL.BanUserAsync ((callbackResult) => {
					if (callbackResult.Contains("Забанен")) {
						IsBanned = true;
					}
					OnPropertyChanged ("AddRemoveBlackListText");
				}, (Id));
			}
		}

		/// <summary>
		/// On removal the Id is dropped from the favorites screen's list even when the reply lacks
		/// the marker. On adding, that screen's list is cleared.
		/// </summary>
		public void RunAddRemoveFavorites () {
			if (IsFavorite) {
				UserDAL.RemoveFromFavoritesAsync ((callbackResult) => {
					if (callbackResult.Contains("Удален из избранных")) {
						IsFavorite = false;
					}
					FavoritesScreenViewModel.getScreen().remove(Id);
					OnPropertyChanged ("AddRemoveFavoritesText");
				}, (Id));
			}
			else {
				UserDAL.AddToFavoritesAsync ((callbackResult) => {
					if (callbackResult.Contains("Добавлен в избранные")) {
						IsFavorite = true;
					}
					FavoritesScreenViewModel.getScreen().clear();
					OnPropertyChanged ("AddRemoveFavoritesText");
				}, (Id));
			}
		}


		#endregion

		#region IPageTitleNameAndCityViewModel implementation

		public event EventHandler TitleChanged;

		public bool IsOnline
		{
			get
			{
				return CurrentDateScreenUser.IsOnline;
			}
			set
			{
				// No change notification is raised here; IsOnline is announced only when the
				// current profile changes.
				CurrentDateScreenUser.IsOnline = value;
			}
		}

		public string TitleCity
		{
			get
			{
				// The city name is looked up from the current profile's CityId on each read. The
				// setter ignores values.
				return GeoHelper.GetCityNameById(CurrentDateScreenUser.CityId);
			}
			set
			{
			}
		}

		public string TitleName
		{
			get
			{
				// Shows the same text as CurName, including the no-recommendations message.
				return CurName;
			}
			set
			{
			}
		}


		#endregion

		#region IPhotosCarouselContainer implementation

		public event EventHandler CurrentChanged;

		public string CurrentCommentCount { get; set; }

		public string CurrentPhotoId { get; set; }

		public bool IsShowButtons
		{
			get
			{
				return _isShowButtons;
			}
			set
			{
				_isShowButtons = value;
				OnPropertyChanged("IsShowButtons");
			}
		}

		/// <summary>
		/// RunPhotos passes this on as the photo screen's current photo text.
		/// </summary>
		public string PhotoNumber
		{
			get
			{
				return _photoNumber;
			}
			set
			{
				if (_photoNumber == value)
					return;
				_photoNumber = value;
				OnPropertyChanged("PhotoNumber");
			}
		}

		public List<Photo> Photos
		{
			get
			{
				return _photos;
			}
			set
			{
				// UpdatePhotos is sent before the property notifications are raised.
				_photos = value;
				MessagingCenter.Send<RecomendationScreenViewModel>(this, "UpdatePhotos");
				OnPropertyChanged("Photos");
				OnPropertyChanged("PhotoNumber");
			}
		}

		public void RunPhotos()
		{
			// Any exception from building the model or navigating is swallowed. With index -1,
			// indexing Contents throws and the tap simply does nothing. Unlike the other screens,
			// this one gets a null return parameter.
			if ((Photos.Count > 0)) {
				try {
					var user = new UserV1 { Id = Contents[SelectedIndex].Id, Name = Contents[SelectedIndex].Name, Image = ImageHelper.GetImageUri160(Contents[SelectedIndex].Image) };
					var model = new PhotosModel { User = user, CurrentPhotoText = PhotoNumber };
					Navigation.NavigateTo(PhotosScreenViewModel.getScreen(model), this.GetType(), null);
				}
				catch (Exception) {
				}
			}
		}
		#endregion

		/// <summary>
		/// The shared instance. The static reply handler writes the list through it.
		/// </summary>
		private static RecomendationScreenViewModel dvm;
		/// <summary>
		/// The user id the current list was loaded for; reparent compares it with the logged-in id.
		/// </summary>
		private int OwnerUserId;

		private ICommand _chatCommand,
		_complainCommand,
		_giftCommand,
		_likeCommand,
		_linkCommand,
		_menuCommand,
		_nextCommand,
		_prevCommand,
		_actionLikeCommand,
		_actionNextCommand,
		_photosCommand;
		private bool _isShowButtons,
		_isShowLike = true;
		/// <summary>
		/// Starts empty so the Count checks work before the first reply arrives.
		/// </summary>
		private List<UserV1> _contents = new List<UserV1>();
		private UserV1 _currentDateScreenUser;
		private string _photoNumber;
		private List<Photo> _photos = new List<Photo>();
		/// <summary>
		/// A value of -1 means no profile is selected yet.
		/// </summary>
		private int _selectedIndex = -1;
		private bool isTryStarted;
		private int tryCount = 20;
	}
}
