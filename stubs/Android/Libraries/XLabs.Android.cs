// Stand-in for the Android halves of XLabs (XLabs.Forms.Droid, XLabs.Platform.Droid): the
// application activity and app, HybridWebView with its renderer, and the stand-in phone as an
// XLabs device (screen, media picker, geolocator).
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Platform.Device;
using XLabs.Platform.Mvvm;
using XLabs.Platform.Services.Geolocation;
using XLabs.Platform.Services.Media;
using AWebView = Android.Webkit.WebView;

[assembly: Dependency(typeof(Geolocator))]

namespace XLabs.Platform.Mvvm
{
	/// <summary>
	/// The running XLabs application.
	/// </summary>
	public interface IXFormsApp
	{
	}
}

namespace XLabs.Forms
{
	public class XFormsApplicationDroid : FormsApplicationActivity
	{
	}

	public class XFormsAppDroid : IXFormsApp
	{
		/// <summary>
		/// Nothing to set up on the stand-in.
		/// </summary>
		public void Init(Activity app, bool initServices = false)
		{
		}
	}
}

namespace XLabs.Forms.Controls
{
	/// <summary>
	/// A web view that scripts can call back into.
	/// </summary>
	public class HybridWebView : Xamarin.Forms.View
	{
	}

	/// <summary>
	/// Renders HybridWebView as a NativeWebView, created when the first element is set.
	/// </summary>
	public class HybridWebViewRenderer : ViewRenderer<HybridWebView, HybridWebViewRenderer.NativeWebView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new NativeWebView(this));
			base.OnElementChanged(e);
		}

		public class NativeWebView : AWebView
		{
			public NativeWebView(HybridWebViewRenderer renderer) : base(renderer.Context)
			{
			}
		}
	}
}

namespace XLabs.Platform.Device
{
	/// <summary>
	/// The stand-in phone.
	/// </summary>
	public class AndroidDevice : IDevice
	{
		AndroidDevice()
		{
		}

		public static IDevice CurrentDevice { get; } = new AndroidDevice();

		public IMediaPicker MediaPicker { get; } = new MediaPicker();

		public IDisplay Display { get; } = new Screen();

		/// <summary>
		/// 1080 × 1920 pixels.
		/// </summary>
		sealed class Screen : IDisplay
		{
			public int Width => 1080;

			public int Height => 1920;
		}
	}
}

namespace XLabs.Platform.Services.Media
{
	/// <summary>
	/// Picks from the gallery or takes with the camera the photo that Plugin.Media.CrossMedia.Photo
	/// gives. While it is null the phone has no camera and no photos: both calls fail with
	/// NotSupportedException.
	/// </summary>
	public class MediaPicker : IMediaPicker
	{
		public Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options) => Pick();

		public Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options) => Pick();

		static Task<MediaFile> Pick()
		{
			var photo = global::Plugin.Media.CrossMedia.Photo;
			return photo == null
				? Task.FromException<MediaFile>(new NotSupportedException("No camera or photos on this device."))
				: Task.FromResult(new MediaFile(photo()));
		}
	}
}

namespace XLabs.Platform.Services.Geolocation
{
	/// <summary>
	/// The position of the stand-in phone (Plugin.Geolocator.CrossGeolocator.DeviceLocation).
	/// Without a location GetPositionAsync fails with PositionUnavailable. No position events
	/// are raised.
	/// </summary>
	public class Geolocator : IGeolocator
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

		public Task<Position> GetPositionAsync(int timeout, CancellationToken cancelToken, bool includeHeading)
		{
			var location = global::Plugin.Geolocator.CrossGeolocator.DeviceLocation;
			return location == null
				? Task.FromException<Position>(new GeolocationException(GeolocationError.PositionUnavailable))
				: Task.FromResult(new Position { Timestamp = DateTimeOffset.Now, Latitude = location.Value.Latitude, Longitude = location.Value.Longitude });
		}
	}
}
