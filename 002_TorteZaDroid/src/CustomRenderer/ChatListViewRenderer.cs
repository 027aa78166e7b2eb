/*
 * Renders the chat list as a Telerik RadListView with a clickable text header, backed by a
 * ChatsDataSourceAdapter that wraps each Chat. A load-on-demand behavior and a
 * ChatListLoadListener are attached to the adapter, and both are stored on it so they can be
 * replaced later. When the element's Items changes, rows are reconciled by ContactId: kept
 * contacts are moved to their new position and refreshed, new ones are inserted and missing ones
 * removed. A change of the view model's Mode clears all rows and installs a fresh behavior first.
 * Every handler reports exceptions as a toast posted to the main thread.
 */
using System;
using System.Collections.Generic;
using Com.Telerik.Widget.List;
using TorteZa.Models.ElraTor;
using TorteZa.Views._ListViews;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using TorteZa.ViewModels.ChatPages;

[assembly: ExportRenderer(typeof(ChatListView), typeof(TorteZa.Droid.CustomRenderer.ChatListViewRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    class ChatListViewRenderer : ViewRenderer<ChatListView, RadListView>
    {
        /// <summary>
        /// Static, so the last seen mode is shared by all instances of this renderer, not kept per
        /// list.
        /// </summary>
        public static string lastMode = "all";
        public void SetAdapter(ElementChangedEventArgs<ChatListView> e)
        {
            try
            {
                var adapter = new ChatsDataSourceAdapter((Xamarin.Forms.Forms.Context as Android.App.Activity), e.NewElement, Control);
                Control.SetAdapter(adapter);
                SetBehaviors(adapter);
            } 
            catch (System.Exception ex) 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "SetAdapter", Description = ex.Message, IsClickable = false });
                }); 
            }

        }

        public void SetBehaviors(ChatsDataSourceAdapter listViewDataSourceAdapter)
        {
            try
            {
                LoadOnDemandBehavior loadOnDemandBehavior = new LoadOnDemandBehavior();
                Control.AddBehavior(loadOnDemandBehavior);
                // Automatic mode starts a load by itself when the list is scrolled near its end;
                // the listener then asks the view model for more.
                loadOnDemandBehavior.Mode = LoadOnDemandBehavior.LoadOnDemandMode.Automatic;

                var listener = new ChatListLoadListener(listViewDataSourceAdapter, this.Element, loadOnDemandBehavior);
                loadOnDemandBehavior.AddListener(listener);

                // Keeping both on the adapter lets a mode change remove exactly this listener and
                // behavior.
                listViewDataSourceAdapter.loadListener = listener;
                listViewDataSourceAdapter.loadOnDemandBehavior = loadOnDemandBehavior;
            }
            catch (System.Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "SetBehaviors", Description = ex.Message, IsClickable = false });
                }); 
            }


        }

        protected override void OnElementChanged(ElementChangedEventArgs<ChatListView> e)
        {
            try {

                base.OnElementChanged(e);

                if (Control == null)
                {
                    var lv = new RadListView(Xamarin.Forms.Forms.Context);

                    SetNativeControl(lv);
                    // The list's header opens the filter sheet.
                    var header = new Android.Widget.TextView(Xamarin.Forms.Forms.Context) { Text = "Выберите фильтр" };
                    header.Click += headerclicked;
                    lv.HeaderView = header;
                }

                // The handler is removed before it is added again, so a reused native control
                // never fires it twice for one tap.
                if (e.OldElement != null)
                {
                    Control.ItemClick -= clicked;
                }

                if (e.NewElement != null)
                {

                    SetAdapter(e);
                    Control.ItemClick += clicked;

                }
            }
            catch (System.Exception ex) 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "OnElementChanged", Description = ex.Message, IsClickable = false });
                }); 
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try {

                base.OnElementPropertyChanged(sender, e);


                var adap = ((ChatsDataSourceAdapter)Control.GetAdapter());

                if (e.PropertyName == ChatListView.ItemsProperty.PropertyName)
                {
                    var vm = (ChatsTelerikScreenViewModel)(adap.element.BindingContext);
                    vm.LastScrolledDate = DateTime.Now;

                    // On a mode switch, rows from the previous mode are dropped and the behavior
                    // is rebuilt, so the new listener starts with empty counters and loading
                    // enabled.
                    lock (lastMode)
                    {
                        if (lastMode != vm.Mode)
                        {
                            adap.Items.Clear();
                            lastMode = vm.Mode;

                            adap.loadOnDemandBehavior.RemoveListener(adap.loadListener);
                            Control.RemoveBehavior(adap.loadOnDemandBehavior);
                            SetBehaviors(adap);
                        }

                    }

                    // Contact ids already shown, used to choose between updating an existing row
                    // and inserting a new one.
                    HashSet<int> old = new HashSet<int>();
                    foreach (ChatWrapper c in adap.Items)
                    {
                        old.Add(c.chat.ContactId);
                    }
                    int i = -1;

                    HashSet<int> newByContactId = new HashSet<int>();
                    foreach (Chat msg in Element.Items)
                    {
                        newByContactId.Add(msg.ContactId);
                        i++;
                        if (old.Contains(msg.ContactId))
                        {
                            // The contact's row may sit further down (a contact before it left
                            // the list, or it moved up): it is moved to index i, so no other
                            // contact's row is overwritten.
                            int k = i;
                            while (((ChatWrapper)adap.GetItem(k)).chat.ContactId != msg.ContactId) k++;
                            // Example: rows [A, B, C] and Items [C, A]. For i = 0, k scans A and
                            // B, finds C at 2 and moves it, giving [C, A, B]. A is already at 1.
                            // The cleanup pass then removes B.
                            if (k != i) adap.Add(i, adap.Remove(k));
                            Chat csOld = ((ChatWrapper)adap.GetItem(i)).chat;
                            // The stored chat is replaced only when one of these four fields
                            // differs.
                            if (msg.LastMsgText != csOld.LastMsgText || msg.LastMsgHtml != csOld.LastMsgHtml || msg.Sticker != csOld.Sticker || msg.ContactOnline!=csOld.ContactOnline)
                            {
                                ((ChatWrapper)adap.GetItem(i)).chat = msg;
                            }
                        }
                        else
                        {
                            adap.Add(i, new ChatWrapper(msg));
                        }
                    }

                    // j is stepped back after each removal, because the next row shifts into the
                    // freed slot and must still be checked.
                    for (var j = 0; j < adap.ItemCount; j++)
                    {
                        ChatWrapper row = (ChatWrapper)adap.GetItem(j);
                        if (!newByContactId.Contains(row.chat.ContactId))
                        {
                            adap.Remove(row); j--;
                        }
                    }


                    adap.NotifyDataSetChanged();
                    // Signals that loading is done, which lets the load-on-demand listener compare
                    // the new item count.
                    adap.NotifyLoadingFinished();

                }
            }
            catch (System.Exception ex) {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "OnElementPropertyChanged", Description = ex.Message, IsClickable = false });
                }); 
            }
        }

        private void clicked(object sender, RadListView.ItemClickEventArgs e)
        {
            try
            {
                var adap = ((ChatsDataSourceAdapter)Control.GetAdapter());
                var chat = ((ChatWrapper)adap.GetItem(e.P0)).chat;
                // Rows with a negative ContactAge ignore taps. For other rows, a touch left of
                // AvaWidth (the scaled avatar width set by the adapter) opens the person, and any
                // other touch opens the chat.
                if (chat.ContactAge >= 0)
                {
                    if (e.P1.GetX() < adap.AvaWidth)
                    {
                        Element.NotifyPersonClicked(chat);
                    }
                    else
                    {
                        Element.NotifyItemSelected(chat);
                    }
                }
            }
            catch (System.Exception ex) 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "OnElementChanged", Description = ex.Message, IsClickable = false });
                }); 
            }
        }

        private void headerclicked(object sender, EventArgs eventArgs)
        {
            Element.NotifyHeaderClicked();
        }
    }
}
