using Plugin.CurrentActivity;
using TorteZa.Interfaces.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(TorteZa.Droid.Services.MinimizeService))]
namespace TorteZa.Droid.Services
{
    /// <summary>
    /// Sends the app to the background, as the home key does, when the back key has nowhere left to
    /// go.
    /// </summary>
    public class MinimizeService : IMinimizeService
    {
        public void Minimize()
        {
            CrossCurrentActivity.Current.Activity.MoveTaskToBack(true);
        }
    }
}
