using Newtonsoft.Json.Linq;
using PushNotification.Plugin.Abstractions;
using TorteZa.DAL;
using Xamarin.Forms;

namespace TorteZa.Helpers
{
    /// <summary>
    /// Receives the push plugin's events (MainApplication passes it to CrossPushNotification).
    /// A push carries the key "screen" with the screen it is about: "Chats" (new message),
    /// "Notifications" (new notification) or "Questionnaire"; a missing key counts as chats.
    /// </summary>
    public class CrossPushNotificationListener : IPushNotificationListener
    {
        /// <summary>
        /// Screen named by the last push; the Android head opens it when the app is started from
        /// the notification (anything but "Questionnaire" and "Notifications" opens the chats).
        /// </summary>
        public static string LastScreen = "";

        public void OnMessage(JObject values, DeviceType deviceType)
        {
            LastScreen = (string)values["screen"] ?? "";

            // Subscribers refresh their lists, so the message is sent on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (LastScreen == "Notifications")
                    MessagingCenter.Send(this, "NotificationRecieved");
                else if (LastScreen != "Questionnaire")
                    MessagingCenter.Send(this, "ChatsMessageRecieved");
            });
        }

        /// <summary>
        /// Hands the device token to the server for the signed-in user; blocks until sent.
        /// </summary>
        public void OnRegistered(string token, DeviceType deviceType)
        {
            UserDAL.UpdateUserMobileInfo(UserDAL.CurrentUserId, "android", token);
        }

        public void OnUnregistered(DeviceType deviceType)
        {
        }

        public void OnError(string message, DeviceType deviceType)
        {
        }

        public bool ShouldShowNotification()
        {
            return true;
        }
    }
}
