// Stand-in for the Forms platform that Xamarin.Forms.Platform.Android installs in Forms.Init:
// Device.PlatformServices and the system resources of the stand-in phone.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	/// <summary>
	/// The Forms platform of the stand-in phone: one main thread that runs posted actions in
	/// order, timers on it, RuntimePlatform Android and the system resources. Alerts and action
	/// sheets are written to the console and left unanswered. Main, the main thread, exists before
	/// the application, as Android's looper does; Init (called by Forms.Init) installs the
	/// platform on it. Other threads (the example, tests) run their work on it through Run.
	/// </summary>
	public sealed class FormsPlatform : SynchronizationContext, IPlatformServices, ISystemResourcesProvider
	{
		static bool installed;
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		readonly Thread thread;

		FormsPlatform()
		{
			thread = new Thread(() =>
			{
				SetSynchronizationContext(this);
				foreach (var action in queue.GetConsumingEnumerable())
				{
					try { action(); }
					catch (Exception e) { Console.WriteLine("main thread: " + e); }
				}
			}) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		/// <summary>
		/// The main thread of the process.
		/// </summary>
		public static FormsPlatform Main { get; } = new FormsPlatform();

		/// <summary>
		/// Installs the platform on Main once per process and returns it.
		/// </summary>
		public static FormsPlatform Init()
		{
			if (!installed)
			{
				installed = true;
				Device.PlatformServices = Main;
				Device.Info = new PhoneInfo();
				Device.SetIdiom(TargetIdiom.Phone);
				DependencyService.RegisterSingleton<ISystemResourcesProvider>(Main);
				MessagingCenter.Subscribe<Page, AlertArguments>(Main, Page.AlertSignalName,
					(page, args) => Console.WriteLine("alert: " + args.Title + " / " + args.Message));
				MessagingCenter.Subscribe<Page, ActionSheetArguments>(Main, Page.ActionSheetSignalName,
					(page, args) => Console.WriteLine("action sheet: " + args.Title + " / " + string.Join(", ", args.Buttons)));
			}
			return Main;
		}

		public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

		public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

		/// <summary>
		/// Runs the function on the main thread and waits for its result.
		/// </summary>
		public T Run<T>(Func<T> f)
		{
			if (Thread.CurrentThread == thread)
				return f();
			var done = new TaskCompletionSource<T>();
			queue.Add(() =>
			{
				try { done.SetResult(f()); }
				catch (Exception e) { done.SetException(e); }
			});
			return done.Task.GetAwaiter().GetResult();
		}

		public void Run(Action a) => Run(() => { a(); return 0; });

		public bool IsInvokeRequired => Thread.CurrentThread != thread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => queue.Add(action);

		public Ticker CreateTicker() => new MainThreadTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input))).Replace("-", "");
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, _ => 14
		};

		public Color GetNamedColor(string name) => Color.Default;

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);

		public IIsolatedStorageFile GetUserStoreForApplication() => new NoStore();

		/// <summary>
		/// The last address the app asked the system to open.
		/// </summary>
		public static Uri OpenedUri;

		public void OpenUriAction(Uri uri) => OpenedUri = uri;

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => BeginInvokeOnMainThread(() =>
			{
				if (!callback())
					timer.Dispose();
			}), null, interval, interval);
		}

		public void QuitApplication() { }

		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

		public IResourceDictionary GetSystemResources() => new ResourceDictionary();

		/// <summary>
		/// An image cache that keeps nothing.
		/// </summary>
		sealed class NoStore : IIsolatedStorageFile
		{
			public Task CreateDirectoryAsync(string path) => Task.CompletedTask;

			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(false);

			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);

			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.MinValue);

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new MemoryStream());

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new MemoryStream());
		}

		/// <summary>
		/// The screen of the stand-in phone: 1080 × 1920 pixels at density 2.625, portrait.
		/// </summary>
		sealed class PhoneInfo : DeviceInfo
		{
			public PhoneInfo()
			{
				CurrentOrientation = DeviceOrientation.Portrait;
			}

			public override Size PixelScreenSize => new Size(1080, 1920);

			public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

			public override double ScalingFactor => 2.625;
		}

		sealed class MainThreadTicker : Ticker
		{
			Timer timer;

			protected override void EnableTimer() =>
				timer = new Timer(_ => Main.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);

			protected override void DisableTimer() => timer?.Dispose();
		}
	}
}
