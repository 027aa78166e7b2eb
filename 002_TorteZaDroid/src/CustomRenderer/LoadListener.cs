/*
 * A Telerik load-on-demand listener that keeps the list adapter it is given. Its load-started and
 * load-finished callbacks take no action.
 */
using System;
using Com.Telerik.Widget.List;

namespace TorteZa.Droid.CustomRenderer
{
    public class LoadListener : Java.Lang.Object, LoadOnDemandBehavior.ILoadOnDemandListener
    {
        private ListViewAdapter listViewAdapter;

        public LoadListener(ListViewAdapter adapter)
        {
            this.listViewAdapter = adapter;
        }

        public void OnLoadFinished()
        {
        }

        public void OnLoadStarted()
        {
        }
    }
}
