using Android.Views;
using Plugin.CurrentActivity;
using TorteZa.Interfaces.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(TorteZa.Droid.Services.KeyboardService))]
namespace TorteZa.Droid.Services
{
    /// <summary>
    /// Sets how the current activity's window makes room for the on-screen keyboard.
    /// </summary>
    public class KeyboardService : IKeyboardService
    {
        public void SetAdjustPan()
        {
            CrossCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);
        }

        public void SetAdjustResize()
        {
            CrossCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }
    }
}
