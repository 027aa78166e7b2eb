// Stand-in for the Plugin.Geolocator contracts (Plugin.Geolocator.Abstractions); the device
// implementation lives in the Android stand-in.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        event EventHandler<PositionErrorEventArgs> PositionError;

        event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// Desired accuracy in metres.
        /// </summary>
        double DesiredAccuracy { get; set; }

        /// <summary>
        /// Whether the device has a location provider at all.
        /// </summary>
        bool IsGeolocationAvailable { get; }

        /// <summary>
        /// Whether location is switched on in the device settings.
        /// </summary>
        bool IsGeolocationEnabled { get; }

        Task<Position> GetPositionAsync(TimeSpan timeout, CancellationToken token, bool includeHeading);
    }

    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
    }

    public class PositionEventArgs : EventArgs
    {
    }
}
