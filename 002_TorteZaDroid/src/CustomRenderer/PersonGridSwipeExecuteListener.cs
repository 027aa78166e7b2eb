/*
 * Swipe listener for the people grid. It reacts only when a swipe ends, by telling the adapter
 * that swipe execution is finished; every other callback is empty.
 */
using Com.Telerik.Widget.List;
using System;
using Xamarin.Forms;
/// <summary>
/// Заготовка для свайпа
/// </summary>
namespace TorteZa.Droid.CustomRenderer
{
    public class PersonGridSwipeExecuteListener : Java.Lang.Object, SwipeExecuteBehavior.ISwipeExecuteListener
    {
        private readonly ListViewAdapter listViewAdapter;

        public PersonGridSwipeExecuteListener(ListViewAdapter adapter)
        {
            this.listViewAdapter = adapter;
        }

        public void OnSwipeProgressChanged(int position, int offset, View swipeContent)
        {

        }

        public void OnExecuteFinished(int position)
        {

        }

        public void OnSwipeEnded(int position, int offset)
        {
            // This runs for every ended swipe, whatever the position or offset.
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
