// Stand-in for Android.Views (Mono.Android): views keep what is set on them; nothing is drawn or
// laid out, and events are raised only when a caller (a test) performs them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public interface IViewParent
	{
	}

	public interface IMenu
	{
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum GravityFlags
	{
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		Center = 17
	}

	public enum LayoutDirection
	{
		Ltr = 0
	}

	public enum TextDirection
	{
		Ltr = 3
	}

	public enum MotionEventActions
	{
		Up = 1,
		Move = 2
	}

	[Flags]
	public enum SoftInput
	{
		AdjustResize = 16,
		AdjustPan = 32
	}

	public class Window : Java.Lang.Object
	{
		/// <summary>
		/// How the window makes room for the on-screen keyboard, as last set.
		/// </summary>
		public SoftInput SoftInputMode { get; private set; }

		public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
	}

	public class MotionEvent : Java.Lang.Object
	{
		float x;

		public MotionEventActions Action { get; private set; }

		public float RawY { get; private set; }

		public float GetX() => x;

		/// <summary>
		/// Makes a touch event at (x, y) of the screen; the view's own coordinates are the same.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
			=> new MotionEvent { Action = action, x = x, RawY = y };
	}

	/// <summary>
	/// Android's View.KeyEventArgs under the short name the Android head imports.
	/// </summary>
	public class KeyEventArgs : EventArgs
	{
		public bool Handled { get; set; }
	}

	public class ViewTreeObserver : Java.Lang.Object
	{
		public event EventHandler GlobalLayout;

		/// <summary>
		/// Tells the listeners that a layout pass ended, as Android does after each one.
		/// </summary>
		public void DispatchOnGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
	}

	public class View : Java.Lang.Object
	{
		ViewTreeObserver viewTreeObserver;
		IOnClickListener onClickListener;

		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
		{
		}

		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Context Context { get; }

		public Resources Resources => Context?.Resources ?? Resources.System;

		public int Id { get; set; } = -1;

		public object Tag { get; set; }

		public ViewStates Visibility { get; set; }

		public float Alpha { get; set; } = 1;

		public bool Clickable { get; set; }

		public bool LongClickable { get; set; }

		public bool Focusable { get; set; }

		public bool FocusableInTouchMode { get; set; }

		public bool IsFocused { get; private set; }

		public Drawable Background { get; set; }

		public Drawable Foreground { get; set; }

		/// <summary>
		/// The background colour last set with SetBackgroundColor.
		/// </summary>
		public Color BackgroundColor { get; private set; }

		/// <summary>
		/// The drawable resource id last set with SetBackgroundResource.
		/// </summary>
		public int BackgroundResource { get; private set; }

		public int PaddingLeft { get; private set; }

		public int PaddingTop { get; private set; }

		public int PaddingRight { get; private set; }

		public int PaddingBottom { get; private set; }

		public float X { get; set; }

		public LayoutDirection LayoutDirection { get; set; }

		public TextDirection TextDirection { get; set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public IViewParent Parent { get; internal set; }

		public View RootView
		{
			get
			{
				var view = this;
				while (view.Parent is View parent)
					view = parent;
				return view;
			}
		}

		public ViewTreeObserver ViewTreeObserver => viewTreeObserver ??= new ViewTreeObserver();

		/// <summary>
		/// Sizes last set with SetMeasuredDimension; Measure keeps them, since nothing is measured here.
		/// </summary>
		public int MeasuredWidth { get; private set; }

		public int MeasuredHeight { get; private set; }

		public int Width => MeasuredWidth;

		public int Height => MeasuredHeight;

		public event EventHandler Click;

		public event EventHandler<TouchEventArgs> Touch;

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
		}

		/// <summary>
		/// Sets what Measure would have measured (public here so that a test can size a view).
		/// </summary>
		public void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		public void ForceLayout()
		{
		}

		public void BringToFront()
		{
		}

		public bool CanResolveLayoutDirection() => true;

		public bool RequestFocus()
		{
			IsFocused = true;
			return true;
		}

		public void ScrollBy(int x, int y)
		{
		}

		public void SetX(float x) => X = x;

		/// <summary>
		/// The height in pixels of the on-screen keyboard the stand-in phone shows; 0 while hidden.
		/// </summary>
		public static int KeyboardHeight { get; set; }

		/// <summary>
		/// The visible part of the window: the stand-in screen above the keyboard.
		/// </summary>
		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			var metrics = Resources.DisplayMetrics;
			outRect.Set(0, 0, metrics.WidthPixels, metrics.HeightPixels - KeyboardHeight);
		}

		public void GetDrawingRect(Rect outRect) => outRect.Set(0, 0, Width, Height);

		public void SetBackgroundColor(Color color) => BackgroundColor = color;

		public void SetBackgroundResource(int resid)
		{
			BackgroundResource = resid;
			Background = Resources.GetDrawable(resid);
		}

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public void SetOnClickListener(IOnClickListener l)
		{
			onClickListener = l;
			Clickable = true;
		}

		/// <summary>
		/// Runs the action on the main thread, after what is already posted.
		/// </summary>
		public bool Post(Action action)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
			return true;
		}

		/// <summary>
		/// Clicks the view as a tap would: the click listener, then the Click event.
		/// </summary>
		public bool PerformClick()
		{
			onClickListener?.OnClick(this);
			Click?.Invoke(this, EventArgs.Empty);
			return onClickListener != null || Click != null;
		}

		/// <summary>
		/// Hands a touch to the Touch handlers; true when one of them handled it.
		/// </summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (Touch == null)
				return false;
			var args = new TouchEventArgs(true, e);
			Touch(this, args);
			return args.Handled;
		}

		public virtual bool DispatchGenericMotionEvent(MotionEvent e) => false;

		public View FindViewById(int id) => FindViewTraversal(id);

		public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;

		internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

		public interface IOnClickListener
		{
			void OnClick(View v);
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public MotionEvent Event { get; }
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}
	}

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public void AddView(View child) => AddView(child, child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent));

		public void AddView(View child, LayoutParams lp)
		{
			child.LayoutParameters = lp;
			child.Parent = this;
			children.Add(child);
		}

		public void RemoveView(View child)
		{
			if (children.Remove(child))
				child.Parent = null;
		}

		public virtual void ChildDrawableStateChanged(View child)
		{
		}

		internal override View FindViewTraversal(int id)
		{
			if (id == Id)
				return this;
			foreach (var child in children)
			{
				var found = child.FindViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}
	}
}
