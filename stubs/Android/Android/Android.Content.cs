// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android): the
// context of the stand-in phone (its resources, assets and services) and intents.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm";

		static readonly Dictionary<Type, Service> runningServices = new Dictionary<Type, Service>();

		protected Context()
		{
		}

		protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// The running application, or this context when none was created.
		/// </summary>
		public virtual Context ApplicationContext => (Context)Application.Current ?? this;

		public virtual Resources Resources => Resources.System;

		public virtual AssetManager Assets => AssetManager.Instance;

		public virtual object GetSystemService(string name) => name == AlarmService ? AlarmManager.Instance : null;

		/// <summary>
		/// Creates the intent's service and calls its OnCreate the first time; a running service is kept.
		/// </summary>
		public virtual ComponentName StartService(Intent service)
		{
			lock (runningServices)
			{
				if (!runningServices.ContainsKey(service.Type))
				{
					var instance = (Service)Activator.CreateInstance(service.Type);
					runningServices[service.Type] = instance;
					instance.OnCreate();
				}
			}
			return new ComponentName(this, service.Type);
		}

		/// <summary>
		/// Calls OnDestroy of the intent's running service; false when it was not running.
		/// </summary>
		public virtual bool StopService(Intent name)
		{
			Service instance;
			lock (runningServices)
			{
				if (!runningServices.Remove(name.Type, out instance))
					return false;
			}
			instance.OnDestroy();
			return true;
		}
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper(Context @base)
		{
		}

		protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	public class Intent : Java.Lang.Object
	{
		public Intent(Context packageContext, Type type)
		{
			Type = type;
		}

		/// <summary>
		/// The component class the intent is for.
		/// </summary>
		public Type Type { get; }
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(Context context, Type type)
		{
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Mcc = 1,
		Mnc = 2,
		Keyboard = 16,
		KeyboardHidden = 32,
		Orientation = 128,
		ScreenLayout = 256,
		UiMode = 512,
		ScreenSize = 1024
	}

	public enum LaunchMode
	{
		SingleTask = 2
	}

	public enum ScreenOrientation
	{
		Portrait = 1
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		/// <summary>
		/// The resources of the stand-in phone.
		/// </summary>
		public static Resources System { get; } = new Resources();

		/// <summary>
		/// The stand-in display: 1080 × 1920 pixels, density 2.625, xdpi 420.
		/// </summary>
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics
		{
			WidthPixels = 1080,
			HeightPixels = 1920,
			Density = 2.625f,
			Xdpi = 420
		};

		/// <summary>
		/// A plain drawable that remembers which resource it came from.
		/// </summary>
		public Drawable GetDrawable(int id) => new Drawable { ResourceId = id };
	}

	/// <summary>
	/// The app's assets; there are no files behind it.
	/// </summary>
	public class AssetManager : Java.Lang.Object
	{
		internal static AssetManager Instance { get; } = new AssetManager();
	}
}
