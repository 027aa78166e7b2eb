/*
 * Swipe listener for the photo list. A long enough swipe in the negative direction asks the
 * PhotosListView to close. After each swipe, the adapter is told that swipe execution finished.
 */
using Com.Telerik.Widget.List;
using TorteZa.Views._ListViews;
using Xamarin.Forms;
/// <summary>
/// Кастомный листнер свайпов
/// </summary>
namespace TorteZa.Droid.CustomRenderer
{
    public class PhotosSwipeExecuteListener :Java.Lang.Object, SwipeExecuteBehavior.ISwipeExecuteListener
    {
        private readonly PhotosListView Element;

        private readonly ListViewAdapter listViewAdapter;

        public PhotosSwipeExecuteListener(ListViewAdapter adapter, RadListView rlv, PhotosListView plv)
        {
            this.listViewAdapter = adapter;
            this.Element = plv;
        }

        public void OnSwipeProgressChanged(int position, int offset, View swipeContent)
        {
        }

        public void OnExecuteFinished(int position)
        {
        }

        public void OnSwipeEnded(int position, int offset)
        {
            // Example: an offset of -150 requests exit and -80 does not. Exactly -100 also
            // requests exit.
            if (offset <= -100)
            {
                Element.NotifyExitRequested();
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
