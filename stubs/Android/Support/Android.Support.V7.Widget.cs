// Stand-in for Android.Support.V7.Widget (support library v7 RecyclerView): a list view that
// keeps its adapter, layout manager and scroll listeners; nothing is laid out, so holders are made
// and bound only when a caller asks.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
	public class RecyclerView : ViewGroup
	{
		public const int ScrollStateIdle = 0;
		public const int ScrollStateSettling = 2;

		Adapter adapter;
		LayoutManager layoutManager;
		readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();

		public RecyclerView(Context context) : base(context)
		{
		}

		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// False: there is never a layout pass in progress.
		/// </summary>
		public bool IsComputingLayout => false;

		public Adapter GetAdapter() => adapter;

		public void SetAdapter(Adapter adapter) => this.adapter = adapter;

		public LayoutManager GetLayoutManager() => layoutManager;

		public void SetLayoutManager(LayoutManager layout) => layoutManager = layout;

		public void ScrollToPosition(int position) => layoutManager?.ScrollToPosition(position);

		/// <summary>
		/// True when the fling would start (a non-zero velocity); nothing moves.
		/// </summary>
		public virtual bool Fling(int velocityX, int velocityY) => velocityX != 0 || velocityY != 0;

		public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);

		/// <summary>
		/// Tells the layout manager and the scroll listeners that the scroll state changed.
		/// </summary>
		protected void ReportScrollState(int state)
		{
			layoutManager?.OnScrollStateChanged(state);
			foreach (var listener in scrollListeners.ToArray())
				listener.OnScrollStateChanged(this, state);
		}

		public abstract class OnScrollListener : Java.Lang.Object
		{
			public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
			{
			}
		}

		public abstract class Adapter : Java.Lang.Object
		{
			protected Adapter()
			{
			}

			protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
			{
			}

			public bool HasStableIds { get; set; }

			public abstract int ItemCount { get; }

			public virtual long GetItemId(int position) => -1;

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			public ViewHolder CreateViewHolder(ViewGroup parent, int viewType) => OnCreateViewHolder(parent, viewType);

			/// <summary>
			/// Binds the holder to the item at position, which becomes its LayoutPosition.
			/// </summary>
			public void BindViewHolder(ViewHolder holder, int position)
			{
				holder.LayoutPosition = position;
				OnBindViewHolder(holder, position);
			}

			/// <summary>
			/// Nothing is shown, so there is nothing to redraw.
			/// </summary>
			public void NotifyDataSetChanged()
			{
			}
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			/// <summary>
			/// A null itemView is kept here, unlike the support library, which throws
			/// IllegalArgumentException.
			/// </summary>
			protected ViewHolder(View itemView)
			{
				ItemView = itemView;
			}

			protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
			{
			}

			public View ItemView { get; }

			public int LayoutPosition { get; internal set; } = -1;
		}

		public sealed class State : Java.Lang.Object
		{
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
			protected LayoutManager()
			{
			}

			protected LayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
			{
			}

			/// <summary>
			/// Does nothing in this stub, unlike the support library, which throws
			/// IllegalStateException when the attached RecyclerView is neither laying out nor
			/// scrolling.
			/// </summary>
			public virtual void AssertInLayoutOrScroll(string message)
			{
			}

			public virtual bool CanScrollHorizontally() => false;

			public virtual bool CanScrollVertically() => false;

			public virtual int ComputeHorizontalScrollExtent(State state) => 0;

			public virtual int ComputeHorizontalScrollOffset(State state) => 0;

			public virtual int ComputeHorizontalScrollRange(State state) => 0;

			public virtual void OnScrollStateChanged(int state)
			{
			}

			public virtual void ScrollToPosition(int position)
			{
			}
		}
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		/// <summary>
		/// The context and reverseLayout are ignored in this stub, unlike the support library,
		/// which keeps reverseLayout and lays items out from the end when it is true.
		/// </summary>
		public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
		{
			Orientation = orientation;
		}

		protected LinearLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public int Orientation { get; }

		public override bool CanScrollHorizontally() => Orientation == Horizontal;

		public override bool CanScrollVertically() => Orientation == Vertical;
	}

	public class GridLayoutManager : LinearLayoutManager
	{
		/// <summary>
		/// spanCount is ignored in this stub, unlike the support library, which keeps it as the
		/// number of spans.
		/// </summary>
		public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
		{
		}

		protected GridLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	public class SearchView : ViewGroup
	{
		public SearchView(Context context) : base(context)
		{
		}
	}
}
