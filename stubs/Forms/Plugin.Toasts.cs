// Stand-in for the Plugin.Toasts contracts (Plugin.Toasts); the implementation lives in the
// Android stand-in.
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    /// <summary>
    /// Shows short notifications to the user.
    /// </summary>
    public interface IToastNotificator
    {
        Task Notify(NotificationOptions options);
    }

    public class NotificationOptions
    {
        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Whether tapping the toast is reported.
        /// </summary>
        public bool IsClickable { get; set; }
    }
}
