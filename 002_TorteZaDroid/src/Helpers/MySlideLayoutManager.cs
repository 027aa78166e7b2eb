/*
 * Telerik slide layout manager that turns off vertical scrolling and ignores scroll state changes;
 * the other overrides shown only call the base class.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Com.Telerik.Widget.List;

namespace TorteZa.Droid.Helpers
{
    public class MySlideLayoutManager : SlideLayoutManager
    {
        /// <summary>
        /// Constructor Xamarin.Android uses when it wraps an instance created on the Java side.
        /// </summary>
        public MySlideLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public MySlideLayoutManager(Context p0) : base(p0)
        {
        }

        public MySlideLayoutManager(Context p0, int p1) : base(p0, p1)
        {
        }
        public double X1;
        public double X2;
        public double Y1;
        public double Y2;
        public int lastState;
        /// <summary>
        /// Horizontal scrolling keeps the base class's answer, so sliding stays horizontal.
        /// </summary>
        public override bool CanScrollHorizontally()
        {
            return base.CanScrollHorizontally();
        }

        public override bool CanScrollVertically()
        {
            // Always false, so this layout manager never scrolls on a vertical drag.
            return false;
        }

        protected override float CalculateScrollProgress()
        {
            return base.CalculateScrollProgress();
        }

        protected override bool CanScroll(int p0)
        {
            return  base.CanScroll(p0);
        }

        public override void AssertInLayoutOrScroll(string message)
        {
            base.AssertInLayoutOrScroll(message);
        }

        public override int ComputeHorizontalScrollOffset(RecyclerView.State state)
        {
            return base.ComputeHorizontalScrollOffset(state);
        }

        public override int ComputeHorizontalScrollRange(RecyclerView.State state)
        {
            return base.ComputeHorizontalScrollRange(state);
        }

        public override int ComputeHorizontalScrollExtent(RecyclerView.State state)
        {
            return base.ComputeHorizontalScrollExtent(state);
        }

        protected override int FindStartOffset()
        {
            return base.FindStartOffset();
        }

        /// <summary>
        /// The empty body does not call the base method, so the base class never sees scroll state
        /// changes.
        /// </summary>
        public override void OnScrollStateChanged(int state)
        {
        }
    }
}
