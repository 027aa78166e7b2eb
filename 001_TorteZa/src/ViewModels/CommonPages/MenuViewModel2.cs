using PushNotification.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Interfaces.Services;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.Views.CommonPages;
using TorteZa.Views.PaymentPages;
using TorteZa.ViewModels.ChatPages;
using TorteZa.ViewModels.PaymentPages;
using TorteZa.ViewModels.UserListPages;
using TorteZa.ViewModels.UserPagePages;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Plugin.Geolocator.Abstractions;

namespace TorteZa.ViewModels.CommonPages
{
	public class MenuViewModel2 : BaseViewModel
	{
		private static MenuViewModel2 menuViewModel;
        /// <summary>
        /// Captured from the thread that constructs the singleton.
        /// </summary>
        private readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();

        private DateTime lastCountersUpdateTime = DateTime.MinValue;
        private BaseViewModel lastViewModel;
        private JObject _me;
        private int _messagesCount;
        private int _notificationsCount;
        private string _PositionLatitude = "N/A";
        private string _PositionLongitude = "N/A";
        private string _PositionStatus = "N/A";

        private ICommand _logoutCommand;
        private ICommand _questionnaireCommand;
        private ICommand _runPageCommand;
        private ICommand _topupCommand;

        private CancellationTokenSource cancelSource;
        private IGeolocator geolocator;

        private MenuViewModel2()
		{
            _runPageCommand = new Command<KeyValuePair<Type, Object>>(
                   (pair) => RunPage(pair),
                   (pair) => { return true; }
               );

            _questionnaireCommand = new Command(
                   () =>  RunQuestionnaire(),
                   () => { return true; }
               );

            _topupCommand = new Command(() => RunTopup());

            _logoutCommand = new Command(() => RunLogout());
        }

        /// <summary>
        /// Returns the most recent person screen in the history, but only if its value is a UserV1.
        /// Otherwise it falls back to the chats screen.
        /// </summary>
        public static BaseViewModel LastPersonViewModel
        {
            get
            {
                if (StackNavigation.Exists(x => x.Key == typeof(PersonScreenViewModel)))
                {
                    var item = StackNavigation.FindLast(x => x.Key == typeof(PersonScreenViewModel));
                    if (item.Value is UserV1)
                        return PersonScreenViewModel.getScreen((UserV1)item.Value);
                }
                return ChatsTelerikScreenViewModel.getScreen();
            }
        }

        public Uri ImgFilePath
        {
            get
            {
                string photoUrl;

                if (this.Me != null)
                {
                    var isMale = (int)Me["Gender"] == 1;

                    // A missing or empty photo falls back to the no-photo placeholder for the
                    // user's gender. When Me is null the female/default placeholder is used.
                    if (!String.IsNullOrEmpty((string)Me["Photo"]))
                    {
                        var photo = (string)Me["Photo"];

                        // если фотка на модерации показываем заглушку
                        if (photo.Contains("not_moder"))
                        {
                            photoUrl = Constant.ImagePathNoPhotoModeration(isMale);
                        }
                        else
                        {
                            photoUrl = ImageHelper.GetImageUri160((string)Me["Photo"]);
                        }
                    }
                    else
                    {
                        photoUrl = Constant.ImagePathNoPhoto(isMale);
                    }                    
                }
                else
                    photoUrl = Constant.ImagePathNoPhoto(false);

                return new Uri(photoUrl); 
            }
            // Only raises the change notification; the value is always computed from Me.
            set { OnPropertyChanged("ImgFilePath"); }
        }

        public bool IsMessagesCountVisible
        {
            get { return MessagesCount > 0; }
            set { OnPropertyChanged("IsMessagesCountVisible"); }
        }

        public bool IsNotificationsCountVisible
        {
            get { return NotificationsCount > 0; }
            set { OnPropertyChanged("IsNotificationsCountVisible"); }
        }

        public ICommand LogoutCommand
        {
            get
            {
                return _logoutCommand;
            }
            set
            {
                if (_logoutCommand == value)
                {
                    return;
                }
                _logoutCommand = value;
                OnPropertyChanged("LogoutCommand");
            }
        }

        public string LoveBalance
        {
            get
            {
                if (Me != null)
                    return Me["Cash"] + " tl";
                return "";
            }
        }

        public string AccountStatus
        {
            get
            {
                // When Me is null the not-activated text is shown too. Only status "1" hides it.
                if (Me != null && Me["AccountStatus"].ToString() == "1")
                    return "";
                return "Не активирован email";
            }
        }
        
        public JObject Me
        {
            get
            {
                return _me;
            }
            set
            {
                if (_me == value)
                    return;
                // The derived display properties depend on Me, so each one is re-announced here.
                _me = value;
                OnPropertyChanged("ImgFilePath");
                OnPropertyChanged("NameWithAge");
                OnPropertyChanged("LoveBalance");
                OnPropertyChanged("AccountStatus");
            }
        }

        public int MessagesCount
        {
            get
            {
                return _messagesCount;
            }
            set
            {
                _messagesCount = value;
                // Assigning the visibility property only raises its change notification; the value
                // is derived from the count.
                IsMessagesCountVisible = (_messagesCount > 0);
                OnPropertyChanged("MessagesCount");
            }
        }

        public String NameWithAge
        {
            get
            {
                if (Me == null)
                    return "";
                var name = ((string)Me["Name"]);
                // NOTE: обрезаем слишком длинное имя пользователя
                if (name != null && name.Length > 10)
                    name = name.Substring(0, 10);
                return name + ", " + (string)(Me["Age"]);
            }
        }

        public int NotificationsCount
        {
            get
            {
                return _notificationsCount;
            }
            set
            {
                _notificationsCount = value;
                IsNotificationsCountVisible = (_notificationsCount > 0);
                OnPropertyChanged("NotificationsCount");
            }
        }

        public string PositionLatitude
        {
            get
            {
                return _PositionLatitude;
            }
            set
            {
                _PositionLatitude = value;
                OnPropertyChanged("PositionLatitude");
            }
        }

        public string PositionLongitude
        {
            get
            {
                return _PositionLongitude;
            }
            set
            {
                _PositionLongitude = value;
                OnPropertyChanged("PositionLongitude");
            }
        }

        public string PositionStatus
        {
            get
            {
                return _PositionStatus;
            }
            set
            {
                _PositionStatus = value;
                OnPropertyChanged("PositionStatus");
            }
        }

        public ICommand QuestionnaireCommand
        {
            get
            {
                return _questionnaireCommand;
            }
            set
            {
                if (_questionnaireCommand == value)
                {
                    return;
                }
               _questionnaireCommand = value;
               OnPropertyChanged("QuestionnaireCommand");
            }
        }

        public ICommand RunPageCommand
        {
            get
            {
                return _runPageCommand;
            }
            set
            {
                if (_runPageCommand == value)
                {
                    return;
                }
                _runPageCommand = value;
                OnPropertyChanged("RunPageCommand");
            }
        }

        public ICommand TopupCommand
        {
            get
            {
                return _topupCommand;
            }
            set
            {
                if (_topupCommand == value)
                {
                    return;
                }
                _topupCommand = value;
                OnPropertyChanged("TopupCommand");
            }
        }

        public static bool IsAnimationInProgress = false;
        public static bool IsAvailableGPS;
        public static bool IsEnabledGPS;

        public static List<KeyValuePair<Type, Object>> StackNavigation = new List<KeyValuePair<Type, Object>>();
        
        public static bool canNavigateBack()
        {
            return (StackNavigation.Count > 0);
        }

        /// <summary>
        /// Single shared menu instance, created on first request.
        /// </summary>
        public static MenuViewModel2 getMenu()
        {
            if (menuViewModel == null)
            {
                menuViewModel = new MenuViewModel2();
            }
            return menuViewModel;
        }

        /// <summary>
        /// Goes back one entry in the history. Does nothing while an animation is running or when
        /// the history is empty.
        /// </summary>
        public static void navigateBack()
        {
            if (IsAnimationInProgress)
                return;
            
            bool stopNavigateBack = false;
            while (!stopNavigateBack)
            {
                try
                {
                    if (StackNavigation.Count >= 1)
                    {
                        // The entry is removed before its page is run. If RunPage throws, the
                        // exception is swallowed and the loop tries the entry below it, so entries
                        // whose pages cannot be opened are dropped until one opens or the history
                        // runs out.
                        KeyValuePair<Type, Object> lastPair = StackNavigation[StackNavigation.Count - 1];
                        StackNavigation.RemoveAt(StackNavigation.Count - 1);
                        // isBack makes RunPage pass no previous page type, so going back does not
                        // record the page being left.
                        RunPage(lastPair, isBack: true);
                        stopNavigateBack = true;
                    }
                    else break;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Adds a screen to the history unless the top entry already has the same page type. Only
        /// the type is compared, so a second person screen for another user replaces nothing and is
        /// not added.
        /// </summary>
        public static void pushToNavigationStack(KeyValuePair<Type, Object> screen)
        {
            if (StackNavigation.Count == 0 || StackNavigation[StackNavigation.Count - 1].Key != screen.Key)
            {
                StackNavigation.Add(screen);
                // The history holds at most 50 entries. The 51st push drops the oldest one.
                if (StackNavigation.Count > 50)
                {
                    StackNavigation.RemoveAt(0);
                }
            }
        }

        public static void RunPage(KeyValuePair<Type, Object> pair)
        {
            RunPage(pair, isBack: false);
        }

        /// <summary>
        /// Opens a page by calling the static "getScreen" method on the view model type through
        /// reflection. If Value is non-null it is passed as the single argument. Otherwise the
        /// method is called with no arguments.
        /// </summary>
        public static void RunPage(KeyValuePair<Type, Object> pair, bool isBack)
        {
            var type = pair.Key;
            // The screen parameter is read before the new screen is created and navigated to.
            var parameter = BaseViewModel.GetScreenParameter;
            var viewModel = type.GetRuntimeMethods().FirstOrDefault(x => x.Name == "getScreen")?.Invoke(null, pair.Value != null ? new object[] { pair.Value } : null);
            // If the type has no getScreen, or it returns something other than a BaseViewModel,
            // nothing happens.
            if (viewModel is BaseViewModel)
                BaseViewModel.Navigation.NavigateTo(((BaseViewModel)viewModel), isBack ? null : ViewModelNavigation.LastModelNavigated?.GetType(), parameter);
        }
        
        /// <summary>
        /// Reads the device position and sends it to the server. The first call after start always
        /// asks the geolocator. Later calls stop early when IsGpsEnabled is false or when less than
        /// 30 minutes have passed since the last successful update.
        /// </summary>
        public async Task GetPosition()
        {
            try
            {
                var isGpsEnabled = IsGpsEnabled();

                // получение доступности и настроек GPS на устройстве
                IsAvailableGPS = geolocator.IsGeolocationAvailable;
                IsEnabledGPS = geolocator.IsGeolocationEnabled;

                cancelSource = new CancellationTokenSource();

                // The displayed position fields are cleared even when the method returns early
                // below.
                PositionStatus = string.Empty;
                PositionLatitude = string.Empty;
                PositionLongitude = string.Empty;
                if (!IsFirstGeoCheck)
                {
                    if (!isGpsEnabled)
                    {
                        return;
                    }

                    if ((DateTime.Now - LastLocationUpdatedTime).TotalMinutes < 30)
                    {
                        return;
                    }
                }



                IsFirstGeoCheck = false;
                // Waits up to 30 seconds. A timeout or any other failure lands in the empty catch,
                // so LastLocationUpdatedTime stays unchanged and the next check tries again.
                var position = await geolocator.GetPositionAsync(
                    TimeSpan.FromSeconds(30),
                    cancelSource.Token,
                    true);


                LastLocationUpdatedTime = DateTime.Now;
                PositionStatus = position.Timestamp.ToString("G");
                // Coordinates are rounded to four decimals as text and parsed back, so the server
                // and La/Lo get the rounded value. For example, 55.751234 becomes "55.7512" and
                // then 55.7512.
                var latitudeText = position.Latitude.ToString("N4");
                var longitudeText = position.Longitude.ToString("N4");
                PositionLatitude = "La: " + latitudeText;
                PositionLongitude = "Lo: " + longitudeText;

                var la = double.Parse(latitudeText);
                var lo = double.Parse(longitudeText);

                // The result is not awaited, and the callback does nothing with the response.
                UserDAL.UpdateUserLocationAsync(UpdateUserLocationCallback, UserDAL.CurrentUserId, la, lo);

                La = la;
                Lo = lo;

                OnPropertyChanged("NameWithAge");
            }
            catch (Exception ex)
            {

            }
        }

        public static double La, Lo;

        /// <summary>
        /// Starts far in the past so the first 30-minute comparison always passes.
        /// </summary>
        private static DateTime LastLocationUpdatedTime = new DateTime(2015, 1, 1);
        /// <summary>
        /// The sign-in the 30 minutes are counted for.
        /// </summary>
        private static string LastLocationTicket;
        private static bool IsFirstGeoCheck = true;

        public void UpdateCurrentUser()
        {
            UserDAL.GetUserByIdAsync(callbackResult => GetUserByIdUpdateCallback(callbackResult), UserDAL.CurrentUserId, false);
        }

        /// <summary>
        /// Stores the user data and then opens the user's own page on the main thread.
        /// </summary>
        public void GetUserByIdUpdateCallback(string callbackResult)
        {
            Me = JObject.Parse(callbackResult);
            var user = new UserV1(Me);

            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.NavigateTo(MyScreenViewModel.getScreen(user));
            });
        }

        public void GetUserByIdCallback(string callbackResult)
        {
            Me = JObject.Parse(callbackResult);
        }

        public void GetUserByIdAndOpenMyPageCallback(string callbackResult)
        {
            Me = JObject.Parse(callbackResult);
            var user = new UserV1(Me);

            // Installs a new default synchronization context on the calling thread before
            // navigating.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            Navigation.NavigateTo(MyScreenViewModel.getScreen(user));

            UpdateCounters();
        }

        /// <summary>
        /// Called when a screen becomes active. It refreshes the position (at most every 30
        /// minutes), the counters and the user data, and then tells the menu which item to mark.
        /// View models not listed send no message, so the previous mark stays.
        /// </summary>
        public void handleHighlight(BaseViewModel vm)
        {
            EnsurePosition();
            UpdateCounters();
            UserDAL.GetUserByIdAsync(callbackResult => GetUserByIdCallback(callbackResult), UserDAL.CurrentUserId, false);
            // The setter ignores the value and only raises the change notification, so the photo
            // is re-read from Me.
            ImgFilePath = null;

            if (vm is OnlineTelerikScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "OnlineScreen");
            else if (vm is ChatsTelerikScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "ChatListScreen");
            else if (vm is NotificationsListViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "NotificationListScreen");
            else if (vm is RecomendationScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "DateScreen");
            else if (vm is SearchScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "SearchScreen");
            else if (vm is MostBeautifulScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "MostBeautifulScreen");
            else if (vm is MostPopularScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "MostPopularScreen");
            else if (vm is FavoritesScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "FavoritesScreen");
            else if (vm is IntersectionsScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "IntersectionsScreen");
            else if (vm is VisitorsScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "VisitorsScreen");
            else if (vm is SeenScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "SeenScreen");
            else if (vm is MyScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "QuestionnaireScreen");
            else if (vm is ComplainScreenViewModel)
                MessagingCenter.Send(this, "MenuHighlightChange", "SupportServiceScreen");

            lastViewModel = vm;
        }

        /// <summary>
        /// Creates the geolocator on first use. Coordinates already stored in La or Lo count as
        /// enabled even if geolocation is now off. Both being exactly zero is treated as "no
        /// position yet".
        /// </summary>
        public bool IsGpsEnabled()
        {
            Setup();

            if (La != 0 || Lo != 0)
                return true;

            if (!geolocator.IsGeolocationEnabled)
                return false;

            if (!geolocator.IsGeolocationAvailable)
                return false;

            return true;
        }        

        /// <summary>
        /// Logs out only if the user answers "Да". The menu is hidden and the login ticket cleared
        /// before the login page is opened; after that the history is cleared and other listeners
        /// are notified.
        /// </summary>
        public void RunLogout()
        {
            if (IsAnimationInProgress)
                return;
            
            Navigation.MyQuestion(res =>
            {

                if (res != null && res.Equals("Да"))
                {
                    Navigation.HideMenu();

                    UserDAL.ClearLoginTicket();
                    Navigation.NavigateTo(LoginViewModel.getScreen());

                    Menu.ClearHistory();
                    MessagingCenter.Send(this, "LogoutWasRun", new StringBuilder());
                }
            }, "Вы действительно хотите выйти?", "Да", "Нет");
        }
        
        /// <summary>
        /// Loads fresh user data from the server before opening the user's own page. The screen
        /// parameter is captured now, before the asynchronous call returns.
        /// </summary>
        public void RunQuestionnaire()
        {
            if (IsAnimationInProgress)
                return;
            
            var param = BaseViewModel.GetScreenParameter;
            UserDAL.GetUserByIdAsync((string t) => {

                Device.BeginInvokeOnMainThread(()=>{

                    Navigation.NavigateTo(MyScreenViewModel.getScreen(new UserV1(JObject.Parse(t))),
                        ViewModelNavigation.LastModelNavigated?.GetType(), param);

                });
            }, UserDAL.CurrentUserId, true);
        }

        /// <summary>
        /// Asks the server for new counts at most once every 3 seconds. Calls inside that window
        /// are ignored, not queued.
        /// </summary>
        public void UpdateCounters()
        {
            if (DateTime.Now.Subtract(lastCountersUpdateTime).TotalSeconds > 3)
            {
                lastCountersUpdateTime = DateTime.Now;

                UserDAL.GetNewCount(result => GetNewCountCallback(result));
            }
        }

        public void UpdateUserLocationCallback(string callbackResult)
        {
        }

        private void ClearHistory()
        {
            StackNavigation.Clear();
        }

        //Получение количества непрочитанных сообщений и уведомлений
        private void GetNewCountCallback(string result)
        {
            try
            {
                // The response has its quotes removed and is read as "messages_notifications". For
                // example, "\"3_5\"" gives 3 messages and 5 notifications, and "7" gives 7
                // messages and 0 notifications. A part that does not parse leaves that counter
                // unchanged.
                result = result.Replace("\"", "");
                if (result.Contains("_"))
                {
                    var values = result.Split('_');
                    int messagesCount;
                    if (Int32.TryParse(values[0], out messagesCount))
                        MessagesCount = messagesCount;

                    int notificationsCount;
                    if (Int32.TryParse(values[1], out notificationsCount))
                        NotificationsCount = notificationsCount;
                }
                else
                {
                    int messagesCount;
                    if (Int32.TryParse(result, out messagesCount))
                        MessagesCount = messagesCount;
                    NotificationsCount = 0;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Обновляет координаты, если с последнего обновления прошло не меньше 30 минут или
        /// пользователь вошёл заново
        /// </summary>
        private async void EnsurePosition()
        {
            var ticket = UserDAL.GetLoginTicket();
            if (LastLocationTicket != ticket)
            {
                LastLocationTicket = ticket;
                LastLocationUpdatedTime = new DateTime(2015, 1, 1);
            }
            if ((DateTime.Now - LastLocationUpdatedTime).TotalMinutes >= 30)
            {
                await GetPosition();
            }
        }

        //Переход на страницу платежей и передача текущего баланса пользователя
        private void RunTopup()
        {
            var user = UserDAL.CurrentUser;
            if (user != null)
            {
                var param = BaseViewModel.GetScreenParameter;
                var p = new PaymentModel()
                {
                    fromUserCash = (int)user["Cash"],
                    fromUserMP = (int)user["MP"]
                };
                Navigation.NavigateTo(PaymentScreenViewModel.getScreen(p),
                    ViewModelNavigation.LastModelNavigated?.GetType(), param);
            }
        }

        /// <summary>
        /// Created once; the event handlers are attached only on that first creation, so they are
        /// never attached twice.
        /// </summary>
        private void Setup()
        {
            if (geolocator == null)
            {
                geolocator = DependencyService.Get<IGeolocatorService>().GetLocator();
                geolocator.DesiredAccuracy = 50;
                geolocator.PositionError += OnListeningError;
                geolocator.PositionChanged += OnPositionChanged;
            }
        }

        private void OnListeningError(object sender, PositionErrorEventArgs e)
        {
        }

        private void OnPositionChanged(object sender, PositionEventArgs e)
        {
        }
    }

}
