// Stand-in for Xamarin.Forms.Platform.Android (the Android platform assembly of Xamarin.Forms):
// Forms.Init, ExportRenderer, the application activity, the renderer bases and stock renderers,
// image source handlers and colour conversion.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AButton = Android.Widget.Button;
using AColor = Android.Graphics.Color;
using ASwitch = Android.Widget.Switch;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
	public enum AndroidTitleBarVisibility
	{
		Never = 1
	}

	/// <summary>
	/// Registers a renderer for an element type. The stand-in creates no renderers, so nothing
	/// reads it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}

	public static class Forms
	{
		/// <summary>
		/// The activity that called Init.
		/// </summary>
		public static Context Context { get; private set; }

		/// <summary>
		/// Installs the Forms platform of the stand-in phone (FormsPlatform).
		/// </summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			global::Xamarin.Forms.Platform.Android.FormsPlatform.Init();
		}

		/// <summary>
		/// Nothing is drawn on the stand-in, so there is no title bar to hide.
		/// </summary>
		public static void SetTitleBarVisibility(AndroidTitleBarVisibility visibility)
		{
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	/// <summary>
	/// The activity that shows a Forms application. LoadApplication must run on the main thread
	/// (FormsPlatform.Run).
	/// </summary>
	public class FormsApplicationActivity : Activity
	{
		/// <summary>
		/// The applications and container pages whose shown pages are followed.
		/// </summary>
		static readonly ConditionalWeakTable<object, object> followed = new ConditionalWeakTable<object, object>();

		/// <summary>
		/// Makes the application current and starts it as Android's Forms does: its main page is
		/// shown (see Show) and OnStart runs.
		/// </summary>
		protected void LoadApplication(Application application)
		{
			Application.Current = application;
			if (followed.TryAdd(application, null))
			{
				application.PropertyChanging += (sender, e) =>
				{
					if (e.PropertyName == nameof(Application.MainPage))
						Hide(application.MainPage);
				};
				application.PropertyChanged += (sender, e) =>
				{
					if (e.PropertyName == nameof(Application.MainPage))
						Show(application.MainPage);
				};
			}
			Show(application.MainPage);
			application.SendStart();
		}

		/// <summary>
		/// Does for a shown page what its renderer does on Android: the page becomes
		/// platform-enabled, so its alerts and action sheets are sent, it appears and it is laid
		/// out on the whole screen. The pages a shown FlyoutPage (MasterDetailPage) or
		/// NavigationPage shows follow as they change.
		/// </summary>
		static void Show(Page page)
		{
			if (page == null || page.IsPlatformEnabled)
				return;
			page.IsPlatformEnabled = true;
			page.SendAppearing();
			page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
			if (page is FlyoutPage flyout)
			{
				// As the flyout's renderer does: each pane gets the screen whenever the flyout lays
				// them out again.
				((IFlyoutPageController)flyout).FlyoutBounds = ((IFlyoutPageController)flyout).DetailBounds = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
				Show(flyout.Flyout);
				Show(flyout.Detail);
				if (followed.TryAdd(flyout, null))
				{
					flyout.PropertyChanging += (sender, e) =>
					{
						if (flyout.IsPlatformEnabled)
							Hide(Shown(flyout, e.PropertyName));
					};
					flyout.PropertyChanged += (sender, e) =>
					{
						if (flyout.IsPlatformEnabled)
							Show(Shown(flyout, e.PropertyName));
					};
				}
			}
			else if (page is NavigationPage navigation)
			{
				Show(navigation.CurrentPage);
				if (followed.TryAdd(navigation, null))
				{
					navigation.Pushed += (sender, e) =>
					{
						var stack = navigation.Navigation.NavigationStack;
						if (navigation.IsPlatformEnabled && stack.Count > 1)
						{
							Hide(stack[stack.Count - 2]);
							Show(e.Page);
						}
					};
					navigation.Popped += (sender, e) =>
					{
						if (navigation.IsPlatformEnabled)
						{
							Hide(e.Page);
							Show(navigation.CurrentPage);
						}
					};
				}
			}
		}

		/// <summary>
		/// Does for a page that is no longer shown what Android does when its renderer goes: it
		/// disappears and is no longer platform-enabled (its alerts wait until it is shown again).
		/// </summary>
		static void Hide(Page page)
		{
			if (page == null || !page.IsPlatformEnabled)
				return;
			page.SendDisappearing();
			page.IsPlatformEnabled = false;
			if (page is FlyoutPage flyout)
			{
				Hide(flyout.Flyout);
				Hide(flyout.Detail);
			}
			else if (page is NavigationPage navigation)
				Hide(navigation.CurrentPage);
		}

		/// <summary>
		/// The page that a flyout's Flyout or Detail property holds; null for other properties.
		/// </summary>
		static Page Shown(FlyoutPage flyout, string propertyName) =>
			propertyName == nameof(FlyoutPage.Flyout) ? flyout.Flyout : propertyName == nameof(FlyoutPage.Detail) ? flyout.Detail : null;
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }

		public TElement NewElement { get; }
	}

	/// <summary>
	/// The native view group that renders a Forms element. Nothing creates renderers on the
	/// stand-in: a caller (a test) creates one and calls SetElement.
	/// </summary>
	public class VisualElementRenderer<TElement> : ViewGroup where TElement : VisualElement
	{
		public VisualElementRenderer() : base(Xamarin.Forms.Forms.Context)
		{
		}

		public TElement Element { get; private set; }

		/// <summary>
		/// Renders the element: OnElementChanged runs, then every property change of the element
		/// goes to OnElementPropertyChanged.
		/// </summary>
		public void SetElement(TElement element)
		{
			var oldElement = Element;
			if (oldElement != null)
				oldElement.PropertyChanged -= OnElementPropertyChanged;
			Element = element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
			if (element != null)
				element.PropertyChanged += OnElementPropertyChanged;
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}
	}

	/// <summary>
	/// A renderer whose native view (Control) is a child of the renderer.
	/// </summary>
	public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null)
				RemoveView(Control);
			Control = control;
			AddView(control);
		}
	}

	public class LabelRenderer : ViewRenderer<Label, TextView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new TextView(Context));
			base.OnElementChanged(e);
		}
	}

	public class EntryRenderer : ViewRenderer<Entry, EditText>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class EditorRenderer : ViewRenderer<Editor, EditText>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class ButtonRenderer : ViewRenderer<Button, AButton>
	{
		/// <summary>
		/// The native button's Tag is the renderer, as on Android.
		/// </summary>
		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new AButton(Context) { Tag = this });
			base.OnElementChanged(e);
		}
	}

	public class PickerRenderer : ViewRenderer<Picker, EditText>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class SwitchRenderer : ViewRenderer<Switch, ASwitch>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new ASwitch(Context));
			base.OnElementChanged(e);
		}
	}

	public static class ColorExtensions
	{
		public static AColor ToAndroid(this Color self) =>
			AColor.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
	}

	/// <summary>
	/// Loads the bitmap of an image source. The stand-in phone has no image data: every handler
	/// gives null.
	/// </summary>
	public interface IImageSourceHandler
	{
		Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
	}

	public sealed class FileImageSourceHandler : IImageSourceHandler
	{
		public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default) => Task.FromResult<Bitmap>(null);
	}

	public sealed class StreamImagesourceHandler : IImageSourceHandler
	{
		public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default) => Task.FromResult<Bitmap>(null);
	}

	public sealed class ImageLoaderSourceHandler : IImageSourceHandler
	{
		public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default) => Task.FromResult<Bitmap>(null);
	}
}
