// Stand-in for the Android half of the PushNotification plugin (PushNotification.Plugin): the
// push service and its message listener. Messages reach the app's listener through
// CrossPushNotification.Listener.
using Android.App;

namespace PushNotification.Plugin
{
	public static class PushNotificationGcmListener
	{
		/// <summary>
		/// Set when the activity was opened from a push notification.
		/// </summary>
		public static bool IsWasCreatedNotification;
	}

	/// <summary>
	/// The background service that receives push messages; it does nothing on the stand-in.
	/// </summary>
	public class PushNotificationService : Service
	{
	}
}
