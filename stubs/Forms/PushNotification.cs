// Stand-in for the PushNotification plugin (PushNotification.Plugin,
// PushNotification.Plugin.Abstractions): registration hands a token to the app's listener.
using System;
using Newtonsoft.Json.Linq;
using PushNotification.Plugin.Abstractions;

namespace PushNotification.Plugin.Abstractions
{
    public enum DeviceType
    {
        Android
    }

    /// <summary>
    /// Registers the device for push messages.
    /// </summary>
    public interface IPushNotification
    {
        void Register();

        void Unregister();
    }

    /// <summary>
    /// The app's receiver of push events.
    /// </summary>
    public interface IPushNotificationListener
    {
        void OnMessage(JObject values, DeviceType deviceType);

        void OnRegistered(string token, DeviceType deviceType);

        void OnUnregistered(DeviceType deviceType);

        void OnError(string message, DeviceType deviceType);

        bool ShouldShowNotification();
    }
}

namespace PushNotification.Plugin
{
    public static class CrossPushNotification
    {
        static IPushNotificationListener listener;

        public static IPushNotification Current { get; } = new PushNotificationImplementation();

        /// <summary>
        /// The app's listener created by Initialize, null before; push messages are delivered to it.
        /// </summary>
        public static IPushNotificationListener Listener => listener;

        /// <summary>
        /// Creates the app's listener; until this is called Register and Unregister do nothing.
        /// </summary>
        public static void Initialize<T>(string senderId) where T : IPushNotificationListener, new()
        {
            listener = new T();
        }

        /// <summary>
        /// Android registration with one token for the life of the process.
        /// </summary>
        class PushNotificationImplementation : IPushNotification
        {
            readonly string token = Guid.NewGuid().ToString();

            public void Register() => listener?.OnRegistered(token, DeviceType.Android);

            public void Unregister() => listener?.OnUnregistered(DeviceType.Android);
        }
    }
}
