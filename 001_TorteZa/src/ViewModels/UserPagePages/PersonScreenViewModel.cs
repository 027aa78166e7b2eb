/*
 * View model for a member's profile screen, kept as one shared instance that getScreen creates
 * once and afterwards points at each newly opened member through reparent. Both the constructor
 * and reparent end in load, which records a profile view and, for active accounts, requests photos
 * whose reply fills Photos, sets the like flag and refreshes the photo command. The commands lead
 * to the chat, complaint, gift and photo carousel screens, passing the static GetScreenParameter
 * so navigation can come back here. Ban and favorite toggles call the server and flip the member's
 * flags only when the reply text contains an expected phrase.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Models;
using TorteZa.ViewModels.ChatPages;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.CommonPages;
using TorteZa.DAL;
using static TorteZa.Data.TorteZaDatabase;
using Newtonsoft.Json.Linq;
using TorteZa.Data;
using TorteZa.Interfaces;
using System.Windows.Input;
using Xamarin.Forms;
using TorteZa.Models.PageModels;
using TorteZa.ViewModels.UserListPages;
using TorteZa.ViewModels.GiftPages;

namespace TorteZa.ViewModels.UserPagePages
{
    /// <summary>
    /// Implements several view interfaces so shared controls can bind to this one object. The
    /// constructor is private, so getScreen is the only way to obtain an instance.
    /// </summary>
    class PersonScreenViewModel : BaseViewModel, IPhotosCarouselContainer, IPageTitleNameAndCityViewModel, IDateFormContainer, IFavoriteContainer
    {
        /// <summary>
        /// Holds the single instance returned by getScreen and reused for every profile. Any state
        /// that reparent does not reset carries over from one member to the next, such as
        /// IsWasAction, PageIsShown, PhotoNumber, IsShowButtons and IsShowLike.
        /// </summary>
        static PersonScreenViewModel pvm;

        /// <summary>
        /// RunActions, RunChat, RunComplain, RunGift, RunLike and RunMenu set this to true. Nothing
        /// in this class sets it back to false.
        /// </summary>
        public bool IsWasAction = false;
        public bool PageIsShown = false;

        private ICommand _actionsCommand;
        private ICommand _addRemoveBlackListCommand;
        private ICommand _addRemoveFavoritesCommand;
        private ICommand _chatCommand;
        private ICommand _complainCommand;
        private ICommand _giftCommand;
        private bool _isShowButtons;
        /// <summary>
        /// Starts true, so liking is allowed before any photo reply arrives. GetUserPhotosCallback
        /// then sets it from whether the server returned any real photos.
        /// </summary>
        private bool _isShowLike = true;
        private ICommand _likeCommand;
        private ICommand _linkCommand;
        private ICommand _menuCommand;
        private string _photoNumber;
        private ICommand _photosCommand;
        private ICommand _profileCommand;

        /// <summary>
        /// Backing field for User, IsBanned, IsFavorite and the title properties. Assigning it
        /// directly raises no change notifications, which is why reparent raises them by hand.
        /// </summary>
        public UserV1 person;
        /// <summary>
        /// Starts as an empty list rather than null, so CanRunLike and CanRunPhotos can check Count
        /// before any photo reply arrives.
        /// </summary>
        private List<Photo> _photos = new List<Photo>();
        
        /// <summary>
        /// Страница анкеты пользователя
        /// </summary>
        private PersonScreenViewModel(UserV1 person) 
        {
            this.person = person;
            // person was just assigned, so the User setter sees the same reference and returns
            // without raising a change.
            User = person;
            // Also assigned in the static getScreen, so this is shared static state rather than
            // per-instance state. It is the parameter handed to NavigateTo when leaving for the
            // chat, gift, complaint and photo screens.
            GetScreenParameter = person;

            // Each CanExecute lambda re-reads its property on every call. The UI asks again only
            // when ChangeCanExecute is called, and this class does that only for PhotosCommand and
            // LikeCommand.
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _linkCommand = new Command(RunLink, () => CanRunLink);
            _chatCommand = new Command(RunChat, () => CanRunChat);
            _giftCommand = new Command(RunGift, () => CanRunGift);
            _likeCommand = new Command(RunLike, () => CanRunLike);
            _photosCommand = new Command(RunPhotos, () => CanRunPhotos);
            _addRemoveFavoritesCommand = new Command(RunAddRemoveFavorites, () => CanAddRemoveFavorites);
            _addRemoveBlackListCommand = new Command(RunAddRemoveBlackList, () => CanAddRemoveBlackList);
            // Built without a CanExecute predicate, so the action sheet command is always enabled.
            _actionsCommand = new Command(RunActions);
            _complainCommand = new Command(RunComplain, () => CanRunComplain);
            // Second entry points to the same favorite and ban toggle handlers, typed as Command
            // and always enabled.
            FavoriteCommand = new Command(RunAddRemoveFavorites, () => true);
            BanCommand = new Command(RunAddRemoveBlackList, () => true);

            // Must run after the commands are created: for a deleted account load assigns Photos,
            // whose setter casts LikeCommand and calls ChangeCanExecute on it.
            load();
        }

        /// <summary>
        /// Команда Действия
        /// </summary>
        public ICommand ActionsCommand
        {
            get { return _actionsCommand; }
            set
            {
                // Compares references, so assigning the same command raises no notification. Every
                // command property below uses this same guard.
                if (_actionsCommand == value)
                {
                    return;
                }
                _actionsCommand = value;
                OnPropertyChanged("ActionsCommand");
            }
        }

        /// <summary>
        /// Команда Выбора пользователей в черный список
        /// </summary>
        public ICommand AddRemoveBlackListCommand
        {
            get
            {
                return _addRemoveBlackListCommand;
            }
            set
            {
                if (_addRemoveBlackListCommand == value)
                {
                    return;
                }
                _addRemoveBlackListCommand = value;
                OnPropertyChanged("AddRemoveBlackListCommand");
            }
        }
        
        /// <summary>
        /// Модальный текст кнопки выбора пользователей в черный список
        /// </summary>
        public string AddRemoveBlackListText
        {
            get
            {
                // Reads IsBanned, whose setter notifies only IsBanned. That is why the ban toggle
                // callbacks raise AddRemoveBlackListText themselves.
                if (!IsBanned)
                    return "Добавить в черный список";
                else
                    return "Убрать из черного списка";
            }
            
        }

        /// <summary>
        /// Команда Выбора пользователей в избранные
        /// </summary>
        public ICommand AddRemoveFavoritesCommand
        {
            get
            {
                return _addRemoveFavoritesCommand;
            }
            set
            {
                if (_addRemoveFavoritesCommand == value)
                {
                    return;
                }
                _addRemoveFavoritesCommand = value;
                OnPropertyChanged("AddRemoveFavoritesCommand");
            }
        }

        /// <summary>
        /// Модальный текст кнопки выбора пользователей в избранные
        /// </summary>
        public string AddRemoveFavoritesText
        {
            get
            {
                // Reads IsFavorite, whose setter notifies only IsFavorite. That is why the
                // favorite toggle callbacks raise AddRemoveFavoritesText themselves.
                if (!IsFavorite)
                    return "Добавить в избранные";
                else
                    return "Убрать из избранных";
            }
            
        }
        
        /// <summary>
        /// Доступна ли Выбора пользователей в черный список
        /// </summary>
        public bool CanAddRemoveBlackList
        {
            get
            {
                // This and the other constant availability properties return true, so the commands
                // built on them are never disabled.
                return true;
            }
        }
        
        /// <summary>
        /// Доступна ли Команда Выбора пользователей в избранные
        /// </summary>
        public bool CanAddRemoveFavorites
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Доступна ли команда Чат?
        /// </summary>
        public bool CanRunChat
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Доступна ли команда Пожаловаться?
        /// </summary>
        public bool CanRunComplain
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Доступна ли команда подарок?
        /// </summary>
        public bool CanRunGift
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Доступна ли команда Нравится?
        /// </summary>
        public bool CanRunLike
        {
            get
            {
                // The no-photo placeholder from GetUserPhotosCallback has Id "" and comes with
                // IsShowLike false, so it fails here. A deleted account's placeholder has a Guid
                // Id and passes the Id test, leaving the result to IsShowLike alone.
                return _photos.Count > 0 && !string.IsNullOrEmpty(_photos[0].Id) && IsShowLike;
            }
        }
        
        /// <summary>
        /// Доступна ли команда Визитка?
        /// </summary>
        public bool CanRunLink
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Доступна ли Кнопка меню?
        /// </summary>
        public bool CanRunMenu
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Доступна ли команда Фотографии?
        /// </summary>
        public bool CanRunPhotos
        {
            get
            {
                // Same first-photo test as CanRunLike, without the like flag. An empty list or the
                // "" placeholder gives false.
                return _photos.Count > 0 && !string.IsNullOrEmpty(_photos[0].Id);
            }
        }
        
        /// <summary>
        /// Команда Чат
        /// </summary>
        public ICommand ChatCommand
        {
            get 
            { 
                return _chatCommand;
            }
            set
            {
                if (_chatCommand == value)
                {
                    return;
                }
                _chatCommand = value;
                OnPropertyChanged("ChatCommand");
            }
        }

        /// <summary>
        /// Команда Пожаловаться
        /// </summary>
        public ICommand ComplainCommand
        {
            get
            {
                return _complainCommand;
            }
            set
            {
                if (_complainCommand == value)
                {
                    return;
                }
                _complainCommand = value;
                OnPropertyChanged("ComplainCommand");
            }
        }

        /// <summary>
        /// Текущая картинка пользователя
        /// </summary>
        public Uri CurImgFilePath
        {
            get
            {
                // When BigImage is empty, falls back to the gender-specific no-photo path from
                // Constant. Either string must be an absolute URI, or the Uri constructor throws.
                if (person == null || string.IsNullOrEmpty(person.BigImage))
                {
                    return new Uri(Constant.ImagePathNoPhoto(person.Gender));
                }
                else
                {
                    return new Uri(person.BigImage);
                }
            }

        }
        
        /// <summary>
        /// Текущее имя пользователя
        /// </summary>
        public string CurName
        {
            get
            {
                if (person == null)
                {
                    return "";
                }
                else
                {
                    // Any status other than 1 is shown as deleted, and load gives those same
                    // accounts a placeholder photo. With status 1, Name "Anna" and Age 25, the
                    // result is "Anna, 25".
                    if (person.AccountStatus != 1)
                    {
                        return "Пользователь удален";
                    }

                    return person.Name + ", " + person.Age;
                }
            }
        }

        /// <summary>
        /// Данные о моих знакомствах
        /// </summary>
        public Uri DatingFormUrl
        {
            get
            {
                // Appends the numeric Id to a fixed base address; for Id 42 the path ends in
                // "/42".
                return new Uri("https://dating.example/Profile/datingformmobile/" + person.Id);
            }
        }

        /// <summary>
        /// Команда Подарок
        /// </summary>
        public ICommand GiftCommand
        {
            get
            {
                return _giftCommand;
            }
            set
            {
                if (_giftCommand == value)
                {
                    return;
                }
                _giftCommand = value;
                OnPropertyChanged("GiftCommand");
            }
        }

        /// <summary>
        /// Id пользователя текущей анкеты
        /// </summary>
        public int Id
        {
            get
            {
                // Returns -1 when no member is set. This Id is what the ban and favorite calls
                // send to the server.
                if(person == null)
                {
                    return -1;
                }
                return person.Id;
            }
        }

        /// <summary>
        /// Notifies on every assignment but does not refresh LikeCommand itself.
        /// GetUserPhotosCallback relies on the Photos setter that follows to call ChangeCanExecute.
        /// </summary>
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

        /// <summary>
        /// Команда Нравится
        /// </summary>
        public ICommand LikeCommand
        {
            get
            {
                return _likeCommand;
            }
            set
            {
                if (_likeCommand == value)
                {
                    return;
                }
                _likeCommand = value;
                OnPropertyChanged("LikeCommand");
            }
        }

        /// <summary>
        /// Команда Визитка
        /// </summary>
        public ICommand LinkCommand
        {
            get
            {
                return _linkCommand;
            }
            set
            {
                if (_linkCommand == value)
                {
                    return;
                }
                _linkCommand = value;
                OnPropertyChanged("LinkCommand");
            }
        }

        /// <summary>
        /// Команда Меню
        /// </summary>
        public ICommand MenuCommand
        {
            get
            {
                return _menuCommand;
            }
            set
            {
                if (_menuCommand == value)
                {
                    return;
                }
                _menuCommand = value;
                OnPropertyChanged("MenuCommand");
            }
        }

        /// <summary>
        /// Команда Фотографии
        /// </summary>
        public ICommand PhotosCommand
        {
            get 
            {
                return _photosCommand;
            }
            set
            {
                if (_photosCommand == value)
                {
                    return;
                }
                _photosCommand = value;
                OnPropertyChanged("PhotosCommand");
            }
        }

        /// <summary>
        /// Количество фотографий пользователя
        /// </summary>
        public string PhotosText
        {
            get
            {
                if (person == null)
                {
                    return "";
                }
                else
                {
                    // Uses the PhotoCount stored on the member, not the loaded list: a count of 3
                    // gives "3 фото". It is re-notified when photos load and on reparent.
                    return person.PhotoCount + " фото";
                }
            }
        }

        /// <summary>
        /// Команда Анкета
        /// </summary>
        public ICommand ProfileCommand
        {
            get
            {
                return _profileCommand;
            }
            set
            {
                if (_profileCommand == value)
                {
                    return;
                }
                _profileCommand = value;
                OnPropertyChanged("ProfileCommand");
            }
        }

        /// <summary>
        /// Получить экран анкеты для пользователя
        /// </summary>
        /// <param name="person"></param>
        /// <returns></returns>
        public static PersonScreenViewModel getScreen(UserV1 person)
        {
            // On the first call the instance is constructed. On later calls it is reparented, even
            // for the same member, which reloads photos and records another view.
            if (pvm == null)
            {
                pvm = new PersonScreenViewModel(person);
            }
            else
            {
                pvm.reparent(person);
            }
            // reparent does not set the navigation parameter, so it is assigned here for both
            // paths.
            GetScreenParameter = person;
            return pvm;
        }

        /// <summary>
        /// Обработчик запроса на фотки
        /// </summary>
        /// <param name="callbackResult"></param>
        public void GetUserPhotosCallback(string callbackResult)
        {
            // Sent before parsing, so subscribers hear it even when the reply is not a JSON array
            // and JArray.Parse throws.
            MessagingCenter.Send(this, "SetItems");

            List<Photo> retVal = new List<Photo>();

            JArray photoInfos = JArray.Parse(callbackResult);

            if (photoInfos.Count > 0)
            {
                foreach (var item in photoInfos)
                {
                    // Each element must carry an absolute FullSizeUrl, because it goes straight
                    // into new Uri. id and commentCount are read as strings and become null when
                    // absent.
                    string fullSizeUrl = (string)item["FullSizeUrl"];
                    string photoId = (string)item["id"];
                    string commentCount = (string)item["commentCount"];
                    retVal.Add(new Photo { Id = photoId, Url = new Uri(fullSizeUrl) , CommentCount = commentCount});
                }
            }

            // With no photos, one placeholder with Id "" keeps the carousel non-empty while
            // CanRunPhotos and CanRunLike evaluate to false. It sets Path instead of Url.
            if (retVal.Count == 0)
            {
                retVal.Add(new Photo { Id = "", Path = Constant.ImagePathNoPhotoBig(person.Gender), CommentCount = "" });
                IsShowLike = false;
            }
            else
                IsShowLike = true;

            // Assigned after IsShowLike, so the LikeCommand.ChangeCanExecute inside the Photos
            // setter sees the new flag. A freshly built list is always a new reference, so the
            // setter never skips.
            Photos = retVal;

            OnPropertyChanged("PhotosText");
            OnPropertyChanged("CanRunPhotos");
            ((Command)PhotosCommand).ChangeCanExecute();
            OnPropertyChanged("PhotosCommand");
        }

        /// <summary>
        /// Переприсвоить пользователя экрану
        /// </summary>
        /// <param name="person"></param>
        public void reparent(UserV1 person)
        {
            this.person = person;
            User = person;
            // Clears the list in place instead of assigning, so the Photos setter does not run. No
            // PhotoUpdated is sent and LikeCommand is not refreshed until the next assignment.
            _photos.Clear();

            // These notifications fire before load, so bindings first read the new member with an
            // empty photo list.
            OnPropertyChanged("PhotosText");
            OnPropertyChanged("CanRunPhotos");
            ((Command)PhotosCommand).ChangeCanExecute();
            OnPropertyChanged("PhotosCommand");
            OnPropertyChanged("CurName");
            OnPropertyChanged("CurImgFilePath");
            OnPropertyChanged("TitleCity");
            OnPropertyChanged("TitleName");
            OnPropertyChanged("PhotosCommand");
            OnPropertyChanged("IsFavorite");
            OnPropertyChanged("IsBanned");
            // Reloads for the new member. The reply guard inside load drops photo replies meant
            // for the previous member.
            load();

            // Sent after load has started its requests, not after they complete.
            MessagingCenter.Send(this, "PersonWasReparented");
            // Raised with a null sender, so handlers cannot use the sender to find this view
            // model.
            TitleChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Нажата команда Действия
        /// </summary>
        public void RunActions()
        {
            // Returns with no effect while the menu animation runs. RunChat, RunComplain, RunGift,
            // RunLike and RunMenu use the same guard; the ban, favorite, link and photo handlers
            // do not.
            if (MenuViewModel2.IsAnimationInProgress)
                return;

            IsWasAction = true;
            // The choice is matched by exact button text, so the labels in the array and the
            // comparisons must change together. A null result does nothing. The sheet's own un-ban
            // label uses "Удалить", which is the text the comparison checks.
            Navigation.MyDisplayActionSheet((result) =>
            {
                if (result != null)
                {
                    if (result.Equals("Сделать подарок"))
                    {
                        this.RunGift();
                    }

                    else if (result.Equals("Пожаловаться"))
                    {
                        this.RunComplain();
                    }

                    else if (result.Equals("Удалить из черного списка") || result.Equals("Добавить в черный список"))
                    {
                        this.RunAddRemoveBlackList();
                    }

                    else if (result.Equals("Убрать из избранных") || result.Equals("Добавить в избранные"))
                    {
                        this.RunAddRemoveFavorites();
                    }
                }
            }, "Выберите действие", null, null, new string[] { "Сделать подарок", "Пожаловаться", IsBanned ? "Удалить из черного списка" : "Добавить в черный список", IsFavorite ? "Убрать из избранных" : "Добавить в избранные" });
        }
        
        /// <summary>
        /// Нажата команда чат
        /// </summary>
        public void RunChat()
        {
            if (MenuViewModel2.IsAnimationInProgress)
                return;

            IsWasAction = true;

            // The chat title uses the same "Name, Age" format as CurName, built here without the
            // account-status check.
            Chat chat = new Chat(person.Id.ToString(), person.Name + ", " + person.Age, person.Image, person.LastVisitDate, person.Gender); 
            object parameter = GetScreenParameter;
    
            // Passing this type and the stored parameter lets navigation return to this screen
            // with its member.
            Navigation.NavigateTo(ChatTelerikScreenViewModel.getScreen(chat), this.GetType(), parameter);
        }

        /// <summary>
        /// Нажато событие Пожаловаться
        /// </summary>
        public void RunComplain()
        {
            if (MenuViewModel2.IsAnimationInProgress)
                return;

            IsWasAction = true;
            object parameter = GetScreenParameter;

            Navigation.NavigateTo(ComplainScreenViewModel.getScreen(person), this.GetType(), parameter);
        }

        /// <summary>
        /// Нажата команда Подарок
        /// </summary>
        public void RunGift()
        {
            if (MenuViewModel2.IsAnimationInProgress)
                return;

            IsWasAction = true;

            object parameter = GetScreenParameter;

            Navigation.NavigateTo(GiftPickerScreenViewModel.getScreen(person), this.GetType(), parameter);
        }

        /// <summary>
        /// Нажата команда Нравится
        /// </summary>
        public void RunLike()
        {
            if (MenuViewModel2.IsAnimationInProgress)
                return;

            IsWasAction = true;

            // Records a positive dating view for the member and ignores the reply. LikeClicked is
            // sent right away without waiting for the server.
            UserDAL.ViewUserDatingAsync((callbackResult) => { }, person.Id, true);

            MessagingCenter.Send(this, "LikeClicked");
        }

        /// <summary>
        /// Нажата команда Визитка
        /// </summary>
        public void RunLink()
        {
            // Reads one item from the local cache database by a fixed key and writes it to debug
            // output. There is no navigation and no animation guard.
            DBCacheItem item = Data.TorteZaDatabase.GetItem(DBCacheItem.GetKey("cik-ticket", "dct", false));
            Navigation.MyDebug(item + "");
        }

        /// <summary>
        /// Нажатие кнопки Меню
        /// </summary>
        public void RunMenu()
        {
            if (MenuViewModel2.IsAnimationInProgress)
                return;

            IsWasAction = true;

            Navigation.ShowMenu();

            // The message carries a new, empty StringBuilder as its argument.
            MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
        }

        /// <summary>
        /// Загрузить данные анкеты пользователя
        /// </summary>
        void load()
        {
            // Accounts with any status other than 1 get one local placeholder photo with a fresh
            // Guid Id, and no photo request is sent. The view request below is sent in both cases.
            if (person.AccountStatus != 1)
            {
                List<Photo> retVal = new List<Photo>();
                string url = Constant.ImagePathNoPhoto(person.Gender);
                string id = Guid.NewGuid().ToString();
                retVal.Add(new Photo { Id = id, Url = new Uri(url) });

                Photos = retVal;
            }
            else
            {
                // Photos arrive later through GetUserPhotosCallback; until then the list is the
                // one cleared in reparent or the initial empty list. A reply that comes after
                // another member was opened is dropped.
                var member = person;
                PhotoDAL.GetUserPhotosAsync((callbackResult) => { if (person == member) GetUserPhotosCallback(callbackResult); }, person.Id);
            }

            // Records that this profile was viewed; the reply is ignored.
            UserDAL.ViewUserAsync((callbackResult) => { }, person.Id);
        }
        /// <summary>
        /// Skips when the reference is unchanged and notifies only User, not the properties derived
        /// from it.
        /// </summary>
        public UserV1 User { get => person; set { if (person == value) return; person = value; OnPropertyChanged(); } }
        public Command BanCommand { get; set; }
        public Command FavoriteCommand { get; set; }

        public bool IsBanned
        {
            // Reads and writes the flag on the UserV1 object itself, so any other holder of that
            // object sees the change.
            get => User.IsBanned;
            set
            {
                User.IsBanned = value;
                OnPropertyChanged();
            }
        }

        public bool IsFavorite
        {
            get => User.IsFavorite;
            set
            {
                User.IsFavorite = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Сменить статус пользователя в черном списке
        /// </summary>
        public void RunAddRemoveBlackList()
        {
            // Picks unban or ban from the current flag. The flag flips only when the reply
            // contains the expected marker word, but the button text is refreshed in both
            // outcomes.
            if (IsBanned)
            {
                UserDAL.UnbanUserAsync((callbackResult) =>
                {
                    if (callbackResult.Contains("Разбанен"))
                    {
                        IsBanned = false;
                    }
                    OnPropertyChanged("AddRemoveBlackListText");
                }, Id);
            }
            else
            {
                UserDAL.BanUserAsync((callbackResult) =>
                {
                    if (callbackResult.Contains("Забанен"))
                    {
                        IsBanned = true;
                    }
                    OnPropertyChanged("AddRemoveBlackListText");
                }, Id);
            }

            
        }

        /// <summary>
        /// Сменить статус пользователя в избранные
        /// </summary>
        public void RunAddRemoveFavorites()
        {
            if (IsFavorite)
            {
                UserDAL.RemoveFromFavoritesAsync((callbackResult) =>
                {
                    if (callbackResult.Contains("Удален из избранных"))
                    {
                        IsFavorite = false;
                    }
                    // Removes the member from the favorites screen whatever the reply says, then
                    // refreshes the button text.
                    FavoritesScreenViewModel.getScreen().remove(Id);
                    OnPropertyChanged("AddRemoveFavoritesText");
                }, Id);
            }
            else
            {
                UserDAL.AddToFavoritesAsync((callbackResult) =>
                {
                    // "Already in favorites" also counts as success, so a repeated add still sets
                    // the flag to true.
                    if (callbackResult.Contains("Добавлен в избранные") 
                    || callbackResult.Contains("Пользователь уже в избранных"))
                    {
                        IsFavorite = true;
                    }
                    // Clears the favorites screen after every add reply, successful or not.
                    FavoritesScreenViewModel.getScreen().clear();
                    OnPropertyChanged("AddRemoveFavoritesText");
                }, Id);
            }
            
            
        }

        public event EventHandler TitleChanged;
        /// <summary>
        /// Reads the member directly and is not re-notified by reparent.
        /// </summary>
        public bool IsOnline => person.IsOnline;

        /// <summary>
        /// Looks up the city name from CityId on every read. reparent raises TitleCity so bindings
        /// re-read it.
        /// </summary>
        public string TitleCity => Global.Location.GeoHelper.GetCityNameById(User.CityId);

        public string TitleName => CurName;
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
        /// Sends PhotoUpdated, the same message the Photos setter uses, only when the text actually
        /// changes.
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
                {
                    return;
                }
                _photoNumber = value;
                MessagingCenter.Send(this, "PhotoUpdated");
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
                if (_photos == value)
                {
                    return;
                }
                _photos = value;
                MessagingCenter.Send(this, "PhotoUpdated");
                OnPropertyChanged("Photos");
                ((Command)LikeCommand).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Перейти на страницу карусели
        /// </summary>
        public void RunPhotos()
        {
            // Checks only Count, so the single placeholder also passes here. The command's
            // CanExecute is what blocks it, through the Id test in CanRunPhotos.
            if (_photos.Count > 0)
            {
                // Any exception from building the carousel screen or navigating is caught and
                // ignored, leaving the user on this screen with no message.
                try
                {
                    object parameter = GetScreenParameter;
                    // The carousel gets the current member and the current photo number text, so
                    // it can open at the same position.
                    PhotosScreenViewModel photosScreen = PhotosScreenViewModel.getScreen(new PhotosModel 
                    { 
                        User = person 
                        , CurrentPhotoText = PhotoNumber 
                    });
                    Navigation.NavigateTo(photosScreen, this.GetType(), parameter);
                    photosScreen.PhotoNumber = photosScreen.PhotoNumber;
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
