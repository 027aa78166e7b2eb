using Com.Telerik.Widget.List;
using TorteZa.Views._ListViews;

namespace TorteZa.Droid.CustomRenderer
{
    /// <summary>
    /// Swipes on the comment list: a comment swiped 100 px or more toward the start is asked to be
    /// deleted (the page confirms, and refuses comments of others).
    /// </summary>
    public class CommentSwipeExecuteListener : Java.Lang.Object, SwipeExecuteBehavior.ISwipeExecuteListener
    {
        private readonly CommentListView Element;

        private readonly CommentListDataSourceAdapter listViewAdapter;

        public CommentSwipeExecuteListener(CommentListDataSourceAdapter adapter, RadListView rlv, CommentListView clv)
        {
            this.listViewAdapter = adapter;
            this.Element = clv;
        }

        public void OnExecuteFinished(int position)
        {
        }

        /// <summary>
        /// The row is closed on every end, whether or not a delete was asked.
        /// </summary>
        public void OnSwipeEnded(int position, int offset)
        {
            if (offset <= -100)
            {
                Element.NotifyDeleteRequested(((CommentWrapper)listViewAdapter.GetItem(position)).comment);
            }
            listViewAdapter.NotifySwipeExecuteFinished();
        }

        public void OnSwipeProgressChanged(int position, int offset, Android.Views.View swipeContent)
        {
        }

        public void OnSwipeStarted(int position)
        {
        }
    }
}
