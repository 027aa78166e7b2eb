// Stand-in for Android.App (Mono.Android): the application, activities and services as the
// stand-in phone runs them, plus the attributes and alarm service the Android head names.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
	}

	public class Application : ContextWrapper
	{
		readonly List<IActivityLifecycleCallbacks> lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

		public Application() : base(null)
		{
			Current = this;
		}

		protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Current = this;
		}

		/// <summary>
		/// The application last created in this process.
		/// </summary>
		internal static Application Current { get; private set; }

		public override Context ApplicationContext => this;

		public virtual void OnCreate()
		{
		}

		public virtual void OnTerminate()
		{
		}

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => lifecycleCallbacks.Add(callback);

		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => lifecycleCallbacks.Remove(callback);

		internal void DispatchActivityCreated(Activity activity, Bundle savedInstanceState)
		{
			foreach (var callback in lifecycleCallbacks.ToArray())
				callback.OnActivityCreated(activity, savedInstanceState);
		}

		internal void DispatchActivityStartedAndResumed(Activity activity)
		{
			foreach (var callback in lifecycleCallbacks.ToArray())
				callback.OnActivityStarted(activity);
			foreach (var callback in lifecycleCallbacks.ToArray())
				callback.OnActivityResumed(activity);
		}

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}

	public class Activity : ContextWrapper
	{
		public Activity() : base(null)
		{
		}

		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Window Window { get; } = new Window();

		/// <summary>
		/// Tells the application's lifecycle callbacks that the activity was created; the app is
		/// in the foreground.
		/// </summary>
		protected internal virtual void OnCreate(Bundle savedInstanceState)
		{
			ActivityManager.InBackground = false;
			Application.Current?.DispatchActivityCreated(this, savedInstanceState);
		}

		/// <summary>
		/// Sends the app to the background, as the home key does.
		/// </summary>
		public bool MoveTaskToBack(bool nonRoot)
		{
			ActivityManager.InBackground = true;
			return true;
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
	}

	/// <summary>
	/// What Android does to start an app, on its main thread: it creates the application and calls
	/// OnCreate, then creates the launcher activity, calls its OnCreate and tells the lifecycle
	/// callbacks that it started and resumed.
	/// </summary>
	public static class ActivityThread
	{
		public static TActivity Start<TApplication, TActivity>(Bundle savedInstanceState = null)
			where TApplication : Application
			where TActivity : Activity, new()
		{
			Xamarin.Forms.Platform.Android.FormsPlatform.Main.Run(() =>
				((TApplication)Activator.CreateInstance(typeof(TApplication), IntPtr.Zero, JniHandleOwnership.DoNotTransfer)).OnCreate());
			return Relaunch<TActivity>(savedInstanceState);
		}

		/// <summary>
		/// Creates the launcher activity, calls its OnCreate and tells the lifecycle callbacks that
		/// it started and resumed: the end of a start, and what Android does when the app is opened
		/// again after its activity was finished (the back key) while the process lives on.
		/// </summary>
		public static TActivity Relaunch<TActivity>(Bundle savedInstanceState = null) where TActivity : Activity, new()
		{
			return Xamarin.Forms.Platform.Android.FormsPlatform.Main.Run(() =>
			{
				var activity = new TActivity();
				activity.OnCreate(savedInstanceState);
				Application.Current.DispatchActivityStartedAndResumed(activity);
				return activity;
			});
		}
	}

	/// <summary>
	/// A background service; StartService creates it and calls OnCreate.
	/// </summary>
	public abstract class Service : ContextWrapper
	{
		protected Service() : base(null)
		{
		}

		protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual void OnCreate()
		{
		}

		public virtual void OnDestroy()
		{
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
	}

	/// <summary>
	/// Holds no alarms: nothing is ever scheduled on the stand-in.
	/// </summary>
	public class AlarmManager : Java.Lang.Object
	{
		internal static AlarmManager Instance { get; } = new AlarmManager();

		public void Cancel(PendingIntent operation)
		{
		}
	}

	public enum Importance
	{
		Foreground = 100,
		Background = 400
	}

	public class ActivityManager : Java.Lang.Object
	{
		/// <summary>
		/// Set by Activity.MoveTaskToBack, cleared when an activity is created.
		/// </summary>
		internal static bool InBackground;

		public static void GetMyMemoryState(RunningAppProcessInfo outState)
			=> outState.Importance = InBackground ? Importance.Background : Importance.Foreground;

		public class RunningAppProcessInfo : Java.Lang.Object
		{
			public Importance Importance { get; set; }
		}
	}

	public class AlertDialog : Java.Lang.Object
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public string Icon { get; set; }
		public string Label { get; set; }
		public Content.PM.LaunchMode LaunchMode { get; set; }
		public bool MainLauncher { get; set; }
		public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
	}
}
