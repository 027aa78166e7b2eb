using Android.Content;
using Android.Support.V7.Widget;

namespace TorteZa.Droid.Helpers
{
    /// <summary>
    /// Grid layout manager of the person grid, which keeps a reference back to its list.
    /// </summary>
    public class MyGridLayoutManager : GridLayoutManager
    {
        /// <summary>
        /// The list this manager lays out; set by PersonGridListViewRenderer.
        /// </summary>
        public RadListViewScroll parent;

        public MyGridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, spanCount, orientation, reverseLayout)
        {
        }
    }
}
