/*
 * Lets the shared Xamarin.Forms code reach the phone's geolocator through DependencyService by
 * handing out the Geolocator plugin's current instance.
 */
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using TorteZa.Interfaces.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(TorteZa.Droid.Services.GeolocatorService))]
namespace TorteZa.Droid.Services
{
    /// <summary>
    /// The phone's geolocator.
    /// </summary>
    public class GeolocatorService : IGeolocatorService
    {
        public IGeolocator GetLocator()
        {
            // The plugin's shared locator is returned, not a new one per call.
            return CrossGeolocator.Current;
        }
    }
}
