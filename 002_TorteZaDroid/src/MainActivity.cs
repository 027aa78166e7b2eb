/*
 * Bootstraps the Android side of a Xamarin.Forms app. MainApplication runs first in the process:
 * it keeps the application context in a static field, starts push notifications, and through
 * lifecycle callbacks keeps the current-activity plugin pointed at the live activity, routing the
 * first activity created after a notification flag to a chosen screen. MainActivity, the launcher,
 * then sets up the rating prompt, toasts, the XLabs resolver and Forms. Only on its first OnCreate
 * in a process does it also set up billing, the SQLite database, screen metrics and the static App
 * before loading it. Purchase results return through OnActivityResult to the billing connection
 * stored in PlatformDependentServicesImpl.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Telerik.XamarinForms.Common.Android;
using SQLite;
using Environment = System.Environment;
using XLabs.Ioc;
using Xamarin.InAppBilling;
using Xamarin.InAppBilling.Utilities;
using TorteZa;
using TorteZa.DAL;
using TorteZa.Views;

namespace TorteZa.Droid
{
    /// <summary>
    /// Static settings; GOOGLE_APIs_ID is passed as the sender id when MainApplication.OnCreate
    /// initializes push notifications.
    /// </summary>
    internal class Keys 
    {
        public static string AzureMobileService_KEY = "";
        public static string AzureMobileService_URL = "";
        public static string GOOGLE_APIs_ID = "YOUR_GCM_SENDER_ID";
    }

	/// <summary>
	/// The listed configuration changes, rotation and screen size among them, are handled by the
	/// running activity instead of recreating it, and SingleTask keeps one instance in its task, so
	/// OnCreate runs rarely.
	/// </summary>
	[Activity (Label = "Татарлав!", 
		Icon = "@drawable/logo2", 
		Theme = "@style/Theme.Splash",
		MainLauncher = true, 
		ConfigurationChanges = ConfigChanges.Mnc | ConfigChanges.Mcc | ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.Keyboard, 
		ScreenOrientation = ScreenOrientation.Portrait, 
		LaunchMode = Android.Content.PM.LaunchMode.SingleTask) ]
    public class MainActivity : XLabs.Forms.XFormsApplicationDroid
	{
		/// <summary>
		/// Survives activity recreation within the process and decides whether OnCreate does its
		/// one-time setup.
		/// </summary>
		static Xamarin.Forms.Application theApp;
		/// <summary>
		/// Overwritten on every OnCreate, so it refers to the most recently created MainActivity.
		/// </summary>
		public static MainActivity CurrentMainActivity;

		/// <summary>
		/// Returns true without calling the base, so the menu is allowed to show with whatever
		/// items it already holds.
		/// </summary>
		public override bool OnPrepareOptionsMenu(Android.Views.IMenu menu)
		{
			return true;
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// Subscribed on every OnCreate, so a recreated activity adds one more handler to the
			// same domain event.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            // Rating prompt settings: TimeSpan(0,0,0,10) is ten seconds, so with zero required
            // uses the first prompt and each remind-later wait are ten seconds.
            AuditApp.Android.AndroidInterceptAudit.Instance.ShowUserIdentifierTextfield = false;
            AuditApp.Android.AndroidInterceptAudit.Instance.UsesUntilPrompt = 0;
            AuditApp.Android.AndroidInterceptAudit.Instance.TimeUntilPrompt = new TimeSpan(0, 00, 00, 10);
            AuditApp.Android.AndroidInterceptAudit.Instance.RemindLaterTimeToWait = new TimeSpan(0, 00, 0, 10);
			AuditApp.Android.AndroidInterceptAudit.Instance.DontRemindButtonText = "Не напоминать";
			AuditApp.Android.AndroidInterceptAudit.Instance.PromptTitle = "Оцените пожалуйста Татарлав";
			AuditApp.Android.AndroidInterceptAudit.Instance.PositiveButtonText = "Мне нравится";
			AuditApp.Android.AndroidInterceptAudit.Instance.RemindLaterButtonText = "Напомнить позже";
			AuditApp.Android.AndroidInterceptAudit.Instance.NegativeButtonText = "Плохое приложение";

            // theApp is static, so it outlives this activity. Every OnCreate binds the plugins and
            // Forms to this activity; a later OnCreate in the same process then skips the one-time
            // setup, billing included, and reloads the same App instance.
            if (theApp == null)
                SetupInAppBilling();

            // Toasts are registered and bound to this activity on every OnCreate, so they always
            // use the newest activity.
            Xamarin.Forms.DependencyService.Register<Plugin.Toasts.ToastNotification>();
            Plugin.Toasts.ToastNotification.Init(this);

            var app = new XLabs.Forms.XFormsAppDroid();
            app.Init(this, true);

            // The resolver is set once per process; on later OnCreate calls the container keeps
            // the IXFormsApp from the first activity, not the app created above.
            if (!Resolver.IsSet)
            {
                var resolverContainer = new SimpleContainer();
                resolverContainer
                    .Register<XLabs.Platform.Device.IDevice>(t => XLabs.Platform.Device.AndroidDevice.CurrentDevice)
                    .Register<XLabs.Platform.Services.Media.IMediaPicker>(t => t.Resolve<XLabs.Platform.Services.Media.MediaPicker>())
                    .Register<XLabs.Platform.Mvvm.IXFormsApp>(app);

                XLabs.Ioc.Resolver.SetResolver(resolverContainer.GetResolver());
            }

            // Forms must be initialized with this activity before LoadApplication.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Forms.Forms.SetTitleBarVisibility(AndroidTitleBarVisibility.Never);

            CurrentMainActivity = this;

            if (theApp == null)
            {
                // The second argument makes sqlite-net store DateTime values as ticks; the file
                // torteza.db lives in the app's documents folder.
                App.SetDatabaseConnection(new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "torteza.db"), true));

                var metrics = Resources.DisplayMetrics;
                // Screen size in density-independent units, e.g. 1080x1920 px at density 3 gives
                // 360x640.
                AppHelper.ScreenSize = new Size(ConvertPixelsToDp(metrics.WidthPixels), ConvertPixelsToDp(metrics.HeightPixels));
                AppHelper.ScreenSizePixels = new Size(metrics.WidthPixels, metrics.HeightPixels);

                AppHelper.Density = Resources.DisplayMetrics.Density;

                AppHelper.ChatZoom = 0.9;
                // Ratio of nominal to physical dpi: density 2 (320 nominal dpi) on an Xdpi of 320
                // gives 1.0; an Xdpi of 400 gives 0.8.
                AppHelper.Zoom = (AppHelper.Density * 160) / metrics.Xdpi;

                // Font scale grows with the square root of width over 360 dp, e.g. 411 dp gives
                // about 1.07; narrower screens would fall below 1 and are clamped to 1.
                var FontX = Math.Sqrt(AppHelper.ScreenSize.Width / 360);
                if (FontX < 1)
                    FontX = 1;
                AppHelper.FontX = FontX;
                // E.g. density 2, 720 px wide and Xdpi 320 gives 2*720/320/3 = 1.5.
                AppHelper.WebViewZoom = (AppHelper.Density * metrics.WidthPixels) / metrics.Xdpi / 3;

                TelerikForms.Init();

                // Writes a startup entry through the error log, tagged with the current user id.
                UserDAL.LogMobileError(null, "Запущена тестовая мобилка " + UserDAL.CurrentUserId);

                theApp = new App();
            }

            LoadApplication (theApp);
		}

        /// <summary>
        /// Logs any unhandled exception with a timestamp; for a user id above 0 the id is
        /// prepended, e.g. "42 ... 05/03/2021 14:07: System.Exception...".
        /// </summary>
        void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
		{
			if (unhandledExceptionEventArgs.ExceptionObject != null)
			{
                string msg = DateTime.Now.ToString("dd/MM/yyyy HH:mm") + ": " + unhandledExceptionEventArgs.ExceptionObject.ToString();
                if (UserDAL.CurrentUserId > 0)
                    msg = UserDAL.CurrentUserId + " ... " + msg;
                UserDAL.LogMobileError(null, msg);
			}
		}

		// Some in-app billing methods
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);
            // Relies on SetupInAppBilling having already created _serviceConnection; purchase
            // flows started from any page report back through this activity.
            PlatformDependentServicesImpl._serviceConnection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
        }
        public void SetupInAppBilling() {
            // The license key is assembled from four parts by Security.Unify using the index
            // array.
            string googleIdAndroid = Security.Unify(new string[] {
				"YOUR_LICENSE_KEY_PART_1", // 0
                "YOUR_LICENSE_KEY_PART_2", // 1
                "YOUR_LICENSE_KEY_PART_3", // 2
                "YOUR_LICENSE_KEY_PART_4"  // 3
            }, new int[] { 0, 1, 2, 3 });

            PlatformDependentServicesImpl._serviceConnection = new InAppBillingServiceConnection(this, googleIdAndroid);

            var inAppBillingService = PlatformDependentServicesImpl._serviceConnection;
            // Handlers are attached only once the service reports a connection; until then
            // BillingHandler events are not subscribed.
            inAppBillingService.OnConnected += () =>
            {

                inAppBillingService.BillingHandler.OnGetProductsError += (responseCode, ownedItems) =>
                {
                    Console.WriteLine("Error getting products");
                };

                inAppBillingService.BillingHandler.OnInvalidOwnedItemsBundleReturned += (ownedItems) =>
                {
                    Console.WriteLine("Invalid owned items bundle returned");
                };

                inAppBillingService.BillingHandler.OnProductPurchasedError += (responseCode, sku) =>
                {
                    Console.WriteLine("Error purchasing item {0}", sku);
                };

                inAppBillingService.BillingHandler.OnPurchaseConsumedError += (responseCode, token) =>
                {
                    Console.WriteLine("Error consuming previous purchase");
                };

                inAppBillingService.BillingHandler.InAppBillingProcesingError += (message) =>
                {
                    Console.WriteLine("In app billing processing error {0}", message);
                };

                // This is the global callback for any in-app purchases, no matter which
                // page of the app initiates the purchase.
                inAppBillingService.BillingHandler.OnProductPurchased += (int response, Xamarin.InAppBilling.Purchase purchase, string purchaseData, string purchaseSignature) =>
                {
                    // The first argument is always false here; the raw response code, purchase
                    // JSON and signature are joined with "|", e.g. "0|{...}|signature".
                    PlatformDependentServicesImpl.notifyTopup(false, purchase.DeveloperPayload, purchase.ProductId, purchase.OrderId, purchase.PurchaseTime, purchase.PurchaseToken, response + "|" + purchaseData + "|" + purchaseSignature);
                };
            };

            // Connect is called after OnConnected is subscribed so the handler is in place when
            // the connection completes.
            inAppBillingService.Connect();
        }

        int ConvertPixelsToDp(float pixelValue)
        {
            // Truncates toward zero, e.g. 1079 px at density 3 gives 359.
            return (int)((pixelValue) / Resources.DisplayMetrics.Density);
        }
    }

    /// <summary>
    /// Created by Android before any activity; the IntPtr constructor is what the runtime uses to
    /// wrap the native object.
    /// </summary>
    [Application]
    public class MainApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {
        public static Context AppContext;

        public MainApplication(IntPtr handle, JniHandleOwnership transer)
            : base(handle, transer)
        {
        }

        public override void OnCreate() {
            base.OnCreate();

            RegisterActivityLifecycleCallbacks(this);

            // Stored statically so StartPushService and StopPushService can be called without an
            // activity; they need OnCreate to have run first.
            AppContext = ApplicationContext;

			PushNotification.Plugin.CrossPushNotification.Initialize<TorteZa.Helpers.CrossPushNotificationListener>(Keys.GOOGLE_APIs_ID);

			// Called from OnCreate, so the push service is started every time the process starts.
			StartPushService();
        }

        public static void StartPushService() {
            AppContext.StartService(new Intent(AppContext, typeof(PushNotification.Plugin.PushNotificationService)));

			// On API 19 and above, after starting the service, any alarm scheduled with a
			// PendingIntent for the same service intent is cancelled.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 19) {
				PendingIntent pendingIntent = PendingIntent.GetService(MainApplication.AppContext, 0,
								new Android.Content.Intent(MainApplication.AppContext, typeof(PushNotification.Plugin.PushNotificationService)),
								0);
				var alarmManager = (AlarmManager)AppContext.GetSystemService(Context.AlarmService);
				alarmManager.Cancel(pendingIntent);
			}
        }

		public static void StopPushService() {
			AppContext.StopService(new Intent(AppContext, typeof(PushNotification.Plugin.PushNotificationService)));

			// Same alarm cancellation as in StartPushService, done after the service is stopped.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 19) {
				PendingIntent pendingIntent = PendingIntent.GetService(MainApplication.AppContext, 0,
								new Android.Content.Intent(MainApplication.AppContext, typeof(PushNotification.Plugin.PushNotificationService)),
								0);
				var alarmManager = (AlarmManager)AppContext.GetSystemService(Context.AlarmService);
				alarmManager.Cancel(pendingIntent);
			}
		}

        public override void OnTerminate()
        {
            base.OnTerminate();

            UnregisterActivityLifecycleCallbacks(this);
        }

        /// <summary>
        /// When the notification flag is set, the next activity creation navigates by LastScreen:
        /// "Questionnaire" opens the user's own screen built from the menu's Me, "Notifications"
        /// opens the list, and any other value opens chats.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            if (PushNotification.Plugin.PushNotificationGcmListener.IsWasCreatedNotification)
            {
                if (TorteZa.Helpers.CrossPushNotificationListener.LastScreen.Equals("Questionnaire"))
                {
                    var menu = TorteZa.ViewModels.CommonPages.MenuViewModel2.getMenu();

                    TorteZa.ViewModels.BaseViewModel.Navigation.NavigateTo(TorteZa.ViewModels.UserPagePages.MyScreenViewModel.getScreen(new Models.UserV1(menu.Me)), null);
                }
                else if (TorteZa.Helpers.CrossPushNotificationListener.LastScreen.Equals("Notifications"))
                {
                    TorteZa.ViewModels.BaseViewModel.Navigation.NavigateTo(TorteZa.ViewModels.CommonPages.NotificationsListViewModel.getScreen(), null);
                }
                else
                {
                    TorteZa.ViewModels.BaseViewModel.Navigation.NavigateTo(TorteZa.ViewModels.ChatPages.ChatsTelerikScreenViewModel.getScreen(), null);
                }

                // Clearing the flag keeps later activity creations from navigating again until a
                // new notification sets it.
                PushNotification.Plugin.PushNotificationGcmListener.IsWasCreatedNotification = false;
            }

            // Created, started and resumed all update the plugin, so it tracks the activity that
            // most recently entered any of these states; the empty callbacks are required by the
            // interface.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}
