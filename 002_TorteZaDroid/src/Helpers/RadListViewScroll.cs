/*
 * Telerik list view that slows vertical flings and filters touches: all input is dropped while
 * IsLoading is true, and a fast series of taps is cut off using the times of the last two Up
 * events.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Com.Telerik.Widget.List;
using TorteZa.Models;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.CommonPages;
using Exception = System.Exception;

namespace TorteZa.Droid.Helpers
{
    public class RadListViewScroll : RadListView
    {
        public bool IsLoading;

        public DateTime previousUpTime = DateTime.MinValue;
        public DateTime lastUpTime = DateTime.MinValue;

        public RadListViewScroll(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public RadListViewScroll(Context p0, IAttributeSet p1, int p2) : base(p0, p1, p2)
        {
        }

        public RadListViewScroll(Context p0, IAttributeSet p1) : base(p0, p1)
        {
        }

        public RadListViewScroll(Context p0) : base(p0)
        {
        }

        public override bool Fling(int velocityX, int velocityY)
        {
            // Only the vertical velocity is divided by three, so 3000 becomes 1000; the horizontal
            // velocity passes unchanged.
            return base.Fling(velocityX, velocityY/3);
        }


        /// <summary>
        /// previousUpTime holds the time of the second-last Up event, so a touch within 0.5 s of it
        /// is dropped, which blocks a third tap in fast series.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (this.IsLoading) {
                return false;
            }
            try {
                if (this.previousUpTime != DateTime.MinValue) {
                    // Example: Ups at 0.0 s and 0.2 s make previousUpTime 0.0, so any event at 0.3
                    // s is dropped and one at 0.6 s passes; the check covers every action, not
                    // only Up.
                    if (DateTime.Now.Subtract(previousUpTime).TotalSeconds < 0.5) {
                        return false;
                    }
                }
                // An Up dropped above returns early and is not recorded.
                if (e.Action == MotionEventActions.Up) {
                    this.previousUpTime = this.lastUpTime;
                    this.lastUpTime = DateTime.Now;
                }
                return base.DispatchTouchEvent(e);
            }
            catch (Exception) {
                // An exception while dispatching drops the event.
                return false;
            }
        }
    }
}
