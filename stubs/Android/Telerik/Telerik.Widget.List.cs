// Stand-in for the Telerik UI for Xamarin Android list binding (Com.Telerik.Widget.List,
// Com.Telerik.Android.Common) and its Forms side (Telerik.XamarinForms.Common.Android): a
// RecyclerView that keeps its adapter and behaviours. Nothing is laid out: items are bound,
// clicked, swiped, flung and loaded when a caller (a test) asks.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Com.Telerik.Android.Common
{
	public interface IFunction
	{
		Java.Lang.Object Apply(Java.Lang.Object p0);
	}
}

namespace Com.Telerik.Widget.List
{
	public class RadListView : RecyclerView
	{
		readonly List<ListViewBehavior> behaviors = new List<ListViewBehavior>();

		/// <summary>
		/// A list starts with a vertical linear layout.
		/// </summary>
		public RadListView(Context context) : base(context)
		{
			SetLayoutManager(new LinearLayoutManager(context, LinearLayoutManager.Vertical, false));
		}

		public RadListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public RadListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected RadListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		public View HeaderView { get; set; }

		/// <summary>
		/// The behaviours added, in order.
		/// </summary>
		public IReadOnlyList<ListViewBehavior> Behaviors => behaviors;

		/// <summary>
		/// Sets the adapter; its NotifyLoadingFinished reaches this list's load-on-demand behaviours.
		/// </summary>
		public void SetAdapter(ListViewAdapter adapter)
		{
			adapter.Owner = this;
			base.SetAdapter(adapter);
		}

		public void AddBehavior(ListViewBehavior behavior) => behaviors.Add(behavior);

		public bool RemoveBehavior(ListViewBehavior behavior) => behaviors.Remove(behavior);

		public void ScrollToEnd() => ScrollToPosition(GetAdapter().ItemCount - 1);

		/// <summary>
		/// A fling across slides moves one slide toward its side (none past the first or the last)
		/// and settles there, as the scroll listeners hear; other layouts don't move.
		/// </summary>
		public override bool Fling(int velocityX, int velocityY)
		{
			if (!(GetLayoutManager() is SlideLayoutManager slides) || !slides.CanScrollHorizontally() || velocityX == 0)
				return base.Fling(velocityX, velocityY);
			var target = slides.CurrentPosition + Math.Sign(velocityX);
			if (target < 0 || target >= GetAdapter().ItemCount)
				return false;
			ReportScrollState(ScrollStateSettling);
			slides.ScrollToPosition(target);
			ReportScrollState(ScrollStateIdle);
			return true;
		}

		/// <summary>
		/// Shows the item at position as scrolling to it would: the adapter creates a holder for
		/// the item's view type and binds the item to it. Returns the holder.
		/// </summary>
		public ListViewHolder BindItem(int position)
		{
			var adapter = (ListViewAdapter)GetAdapter();
			var holder = (ListViewHolder)adapter.CreateViewHolder(this, adapter.GetItemViewType(position));
			adapter.BindViewHolder(holder, position);
			return holder;
		}

		/// <summary>
		/// Taps the item at position, x pixels from the left edge (by default the middle of the
		/// stand-in screen): raises ItemClick.
		/// </summary>
		public void PerformItemClick(int position, float x = 540) =>
			ItemClick?.Invoke(this, new ItemClickEventArgs(position, MotionEvent.Obtain(0, 0, MotionEventActions.Up, x, 0, 0)));

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(int p0, MotionEvent p1)
			{
				P0 = p0;
				P1 = p1;
			}

			/// <summary>
			/// The item's position.
			/// </summary>
			public int P0 { get; }

			public MotionEvent P1 { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(int p0, MotionEvent p1)
			{
				P0 = p0;
				P1 = p1;
			}

			/// <summary>
			/// The item's position.
			/// </summary>
			public int P0 { get; }

			public MotionEvent P1 { get; }
		}
	}

	/// <summary>
	/// An adapter over a list of items; by default each item is shown as a text view.
	/// </summary>
	public class ListViewAdapter : RecyclerView.Adapter
	{
		public ListViewAdapter(IList items)
		{
			Items = items;
		}

		public IList Items { get; }

		public override int ItemCount => Items.Count;

		/// <summary>
		/// The list the adapter was set on.
		/// </summary>
		internal RadListView Owner { get; set; }

		public Java.Lang.Object GetItem(int position) => (Java.Lang.Object)Items[position];

		public void Add(int index, Java.Lang.Object item) => Items.Insert(index, item);

		public bool Remove(Java.Lang.Object item)
		{
			var found = Items.Contains(item);
			Items.Remove(item);
			return found;
		}

		public Java.Lang.Object Remove(int index)
		{
			var item = GetItem(index);
			Items.RemoveAt(index);
			return item;
		}

		/// <summary>
		/// -1: items have no ids unless a subclass gives them.
		/// </summary>
		public virtual long GetItemId(Java.Lang.Object item) => -1;

		public override long GetItemId(int position) => GetItemId(GetItem(position));

		public virtual int GetItemViewType(int position) => 0;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => OnCreateItemViewHolder(parent, viewType);

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => OnBindItemViewHolder((ListViewHolder)holder, GetItem(position));

		public virtual ListViewHolder OnCreateItemViewHolder(ViewGroup parent, int viewType) => new ListViewHolder(new TextView(parent.Context));

		public virtual void OnBindItemViewHolder(ListViewHolder holder, Java.Lang.Object entity) => ((TextView)holder.ItemView).Text = entity?.ToString();

		/// <summary>
		/// Ends a load started by a load-on-demand behaviour: its listeners' OnLoadFinished run.
		/// </summary>
		public void NotifyLoadingFinished()
		{
			if (Owner == null)
				return;
			foreach (var behavior in Owner.Behaviors)
				(behavior as LoadOnDemandBehavior)?.LoadFinished();
		}

		/// <summary>
		/// A swipe on the stand-in ends at once, so there is nothing to close.
		/// </summary>
		public void NotifySwipeExecuteFinished()
		{
		}
	}

	/// <summary>
	/// An adapter that picks the view type of each item from the item itself.
	/// </summary>
	public class ListViewDataSourceAdapter : ListViewAdapter
	{
		public ListViewDataSourceAdapter(IList items) : base(items)
		{
		}

		public virtual int GetItemViewType(Java.Lang.Object p0) => 0;

		public override int GetItemViewType(int position) => GetItemViewType(GetItem(position));
	}

	public class ListViewHolder : RecyclerView.ViewHolder
	{
		public ListViewHolder(View itemView) : base(itemView)
		{
		}
	}

	public abstract class ListViewBehavior : Java.Lang.Object
	{
	}

	/// <summary>
	/// Loads more items on demand: StartLoad runs the listeners' OnLoadStarted, and the adapter's
	/// NotifyLoadingFinished their OnLoadFinished.
	/// </summary>
	public class LoadOnDemandBehavior : ListViewBehavior
	{
		readonly List<ILoadOnDemandListener> listeners = new List<ILoadOnDemandListener>();

		public bool Enabled { get; set; } = true;

		/// <summary>
		/// How many items may remain below the last shown one before an automatic load.
		/// </summary>
		public int MaxRemainingItems { get; set; }

		public LoadOnDemandMode Mode { get; set; }

		public void AddListener(ILoadOnDemandListener listener) => listeners.Add(listener);

		public void RemoveListener(ILoadOnDemandListener listener) => listeners.Remove(listener);

		/// <summary>
		/// Starts a load unless the behaviour is disabled.
		/// </summary>
		public void StartLoad()
		{
			if (!Enabled)
				return;
			foreach (var listener in listeners.ToArray())
				listener.OnLoadStarted();
		}

		/// <summary>
		/// Nothing is shown on the stand-in, so there is no loading indicator to hide.
		/// </summary>
		public void EndLoad()
		{
		}

		internal void LoadFinished()
		{
			foreach (var listener in listeners.ToArray())
				listener.OnLoadFinished();
		}

		public interface ILoadOnDemandListener
		{
			void OnLoadStarted();

			void OnLoadFinished();
		}

		public enum LoadOnDemandMode
		{
			Automatic = 1
		}
	}

	/// <summary>
	/// Lets the user swipe items; a test swipes one through Swipe.
	/// </summary>
	public class SwipeExecuteBehavior : ListViewBehavior
	{
		readonly List<ISwipeExecuteListener> listeners = new List<ISwipeExecuteListener>();

		public bool AutoDissolve { get; set; } = true;

		public int SwipeLimitStart { get; set; }

		public int SwipeLimitEnd { get; set; }

		public void AddListener(ISwipeExecuteListener listener) => listeners.Add(listener);

		/// <summary>
		/// Swipes the item at position by offset pixels (negative toward the start), held within
		/// the swipe limits, and lets it go: the listeners hear the start and the end.
		/// </summary>
		public void Swipe(int position, int offset)
		{
			offset = Math.Max(SwipeLimitStart, Math.Min(SwipeLimitEnd, offset));
			foreach (var listener in listeners.ToArray())
			{
				listener.OnSwipeStarted(position);
				listener.OnSwipeEnded(position, offset);
			}
		}

		public interface ISwipeExecuteListener
		{
			void OnSwipeStarted(int position);

			void OnSwipeProgressChanged(int position, int offset, View swipeContent);

			void OnSwipeEnded(int position, int offset);

			void OnExecuteFinished(int position);
		}
	}

	/// <summary>
	/// Lays items out as slides, one shown at a time; nothing is laid out on the stand-in.
	/// </summary>
	public class SlideLayoutManager : RecyclerView.LayoutManager
	{
		readonly int orientation;

		public SlideLayoutManager(Context context) : this(context, LinearLayoutManager.Horizontal)
		{
		}

		public SlideLayoutManager(Context context, int orientation)
		{
			this.orientation = orientation;
		}

		protected SlideLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// The position of the slide shown.
		/// </summary>
		public int CurrentPosition { get; private set; }

		public override void ScrollToPosition(int position) => CurrentPosition = position;

		public override bool CanScrollHorizontally() => orientation == LinearLayoutManager.Horizontal;

		protected virtual float CalculateScrollProgress() => 0;

		protected virtual bool CanScroll(int direction) => false;

		protected virtual int FindStartOffset() => 0;
	}
}

namespace Telerik.Widget.List
{
	/// <summary>
	/// The list under the name without the Com. prefix that the Android head also uses.
	/// </summary>
	public abstract class RadListView : Com.Telerik.Widget.List.RadListView
	{
		protected RadListView(Context context) : base(context)
		{
		}
	}
}

namespace Telerik.XamarinForms.Common.Android
{
	public static class TelerikForms
	{
		/// <summary>
		/// Nothing to set up on the stand-in.
		/// </summary>
		public static void Init()
		{
		}
	}
}
