/*
 * Listens to a Telerik load-on-demand behavior and asks the view's BindingContext, cast to
 * BaseViewModel, for more results each time a load starts. It saves the adapter's item count
 * before each load and compares it when the load finishes. After enough loads in a row that add no
 * items, it ends loading and turns the behavior off at the next start.
 */
using System;
using Android.Runtime;
using Com.Telerik.Widget.List;

namespace TorteZa.Droid.CustomRenderer
{
    class ChatListLoadListener : Java.Lang.Object, LoadOnDemandBehavior.ILoadOnDemandListener
    {
        private readonly ListViewAdapter listViewAdapter;
        private readonly Xamarin.Forms.View view;
        private readonly LoadOnDemandBehavior behavior;
        /// <summary>
        /// Adapter item count taken in OnLoadStarted and read again in OnLoadFinished.
        /// </summary>
        private int countBefore;
        private bool bFinish = false;
        /// <summary>
        /// Counts consecutive finished loads that left the item count unchanged; any growth resets
        /// it to zero.
        /// </summary>
        private int bFinishCount = 0;

        public ChatListLoadListener(ListViewAdapter adapter, Xamarin.Forms.View view, LoadOnDemandBehavior behavior)
        {
            this.listViewAdapter = adapter;
            this.view = view;
            this.behavior = behavior;
        }

        public void OnLoadFinished()
        {
            try
            {
                if (this.listViewAdapter.ItemCount == this.countBefore)
                {
                    bFinishCount++;
                    // Becomes true on the third empty load in a row (1, 2, then 3 > 2), which sets
                    // bFinish and stops the current load.
                    if (bFinishCount > 2)
                    {
                        this.bFinish = true;
                        this.behavior.EndLoad();
                    }
                }
                else
                {
                    bFinishCount = 0;
                }
            }
            catch (System.Exception ex)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "OnLoadFinished", Description = ex.Message, IsClickable = false });
                });
            }
        }

        public void OnLoadStarted()
        {
            try
            {
                if (!this.bFinish)
                {
                    this.countBefore = this.listViewAdapter.ItemCount;
                    ((TorteZa.ViewModels.BaseViewModel)this.view.BindingContext).RunSearchResultMore();
                }
                else
                {
                    // Once finished, the next start disables the behavior and clears its
                    // remaining-items threshold, so no further requests are made.
                    this.behavior.MaxRemainingItems = -1;
                    this.behavior.Enabled = false;
                    this.behavior.EndLoad();
                }
            }
            catch (System.Exception ex)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "OnLoadStarted", Description = ex.Message, IsClickable = false });
                });
            }
        }
    }
}
