/*
 * Shows a non-clickable toast titled with type and bodied with message, posted to the main thread
 * so any thread may call ShowError.
 */
using Plugin.Toasts;
using Xamarin.Forms;

namespace TorteZa.Helpers
{
    public class Logger
    {
        public static void ShowError(string type, string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions()
                {
                    Title = type,
                    Description = message,
                    IsClickable = false
                });
            });
        }
    }
}
