// Stand-in for the Android implementations of the Plugin.* libraries (Plugin.Toasts,
// Plugin.CurrentActivity, Plugin.Connectivity, Plugin.Geolocator) on the stand-in phone.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Toasts
{
	/// <summary>
	/// Shows each toast by writing it to the console.
	/// </summary>
	public class ToastNotification : IToastNotificator
	{
		/// <summary>
		/// The last toast shown.
		/// </summary>
		public static NotificationOptions Last;

		/// <summary>
		/// Nothing to set up on the stand-in.
		/// </summary>
		public static void Init(Activity activity)
		{
		}

		public Task Notify(NotificationOptions options)
		{
			Console.WriteLine("toast: " + options.Title + " / " + options.Description);
			Last = options;
			return Task.CompletedTask;
		}
	}
}

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Activity Activity { get; set; }
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivity();

		sealed class CurrentActivity : ICurrentActivity
		{
			public Activity Activity { get; set; }
		}
	}
}

namespace Plugin.Connectivity
{
	public interface IConnectivity
	{
		bool IsConnected { get; }
	}

	/// <summary>
	/// The stand-in phone is always connected.
	/// </summary>
	public static class CrossConnectivity
	{
		public static IConnectivity Current { get; } = new Connectivity();

		sealed class Connectivity : IConnectivity
		{
			public bool IsConnected => true;
		}
	}
}

namespace Plugin.Geolocator
{
	public static class CrossGeolocator
	{
		public static IGeolocator Current { get; } = new Geolocator();

		/// <summary>
		/// Where the stand-in phone is (Kazan by default); null when it has no fix. Read by this
		/// geolocator and by the XLabs one.
		/// </summary>
		public static (double Latitude, double Longitude)? DeviceLocation { get; set; } = (55.7961, 49.1064);

		/// <summary>
		/// Geolocation is available and switched on. Without a fix GetPositionAsync is cancelled,
		/// as when the time-out passes on a device. No position events are raised.
		/// </summary>
		sealed class Geolocator : IGeolocator
		{
			public event EventHandler<PositionErrorEventArgs> PositionError
			{
				add { }
				remove { }
			}

			public event EventHandler<PositionEventArgs> PositionChanged
			{
				add { }
				remove { }
			}

			public double DesiredAccuracy { get; set; } = 100;

			public bool IsGeolocationAvailable => true;

			public bool IsGeolocationEnabled => true;

			public Task<Position> GetPositionAsync(TimeSpan timeout, CancellationToken token, bool includeHeading)
			{
				var location = DeviceLocation;
				return location == null
					? Task.FromCanceled<Position>(new CancellationToken(true))
					: Task.FromResult(new Position { Timestamp = DateTimeOffset.Now, Latitude = location.Value.Latitude, Longitude = location.Value.Longitude });
			}
		}
	}
}
