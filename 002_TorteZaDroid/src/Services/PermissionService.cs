using System.Threading.Tasks;
using TorteZa.Interfaces.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(TorteZa.Droid.Services.PermissionService))]
namespace TorteZa.Droid.Services
{
    /// <summary>
    /// The app targets API 22 (Properties/AndroidManifest.xml), so Android grants the manifest's
    /// camera permission at install time and nothing is asked at run time.
    /// </summary>
    public class PermissionService : IPermissionService
    {
        public Task<bool> GetCameraPermission()
        {
            return Task.FromResult(true);
        }
    }
}
