using Android.Media;
using Plugin.CurrentActivity;
using TorteZa.Interfaces.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(TorteZa.Droid.Services.SystemSoundPlayer))]
namespace TorteZa.Droid.Services
{
    /// <summary>
    /// Plays the phone's notification sound, as for a new message or notification.
    /// </summary>
    public class SystemSoundPlayer : ISystemSoundPlayer
    {
        public void PlaySound()
        {
            RingtoneManager.GetRingtone(CrossCurrentActivity.Current.Activity, RingtoneManager.GetDefaultUri(RingtoneType.Notification)).Play();
        }
    }
}
