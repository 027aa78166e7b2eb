/*
 * Shows a list of users in a horizontally scrolling Telerik RadListView and keeps its rows in step
 * with the element's Items. OnElementChanged builds the native list once, attaches an
 * ActiveSearchDataSourceAdapter and moves the ItemClick handler from the old element to the new
 * one. When Items changes, OnElementPropertyChanged edits the adapter's rows in place: it drops
 * rows whose user is gone, refreshes rows whose online state changed and inserts rows for new
 * users. A tapped row's user is passed back to the element through NotifyItemSelected.
 */
using System;
using TorteZa.Models;
using TorteZa.Views._ListViews;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Support.V7.Widget;
using Com.Telerik.Widget.List;
using System.Linq;

[assembly: ExportRenderer(typeof(ActiveSearchListView), typeof(TorteZa.Droid.CustomRenderer.ActiveSearchListViewRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class ActiveSearchListViewRenderer : ViewRenderer<ActiveSearchListView, RadListView>
    {
        public void setAdapter(ElementChangedEventArgs<ActiveSearchListView> e)
        {
            var adapter = new ActiveSearchDataSourceAdapter((Xamarin.Forms.Forms.Context as Android.App.Activity), e.NewElement, Control);
            Control.SetAdapter(adapter);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ActiveSearchListView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                var lv = new RadListView(Xamarin.Forms.Forms.Context);
                // A grid with a span count of 1 and horizontal orientation puts every item in a
                // single row that scrolls sideways.
                var layout = new GridLayoutManager(Xamarin.Forms.Forms.Context, 1, LinearLayoutManager.Horizontal, false);
                lv.SetLayoutManager(layout);

                SetNativeControl(lv);
            }

            if (e.OldElement != null)
            {
                // The handler is removed before it is added again, so a reused native control
                // never fires it twice for one tap.
                Control.ItemClick -= clicked;
            }

            if (e.NewElement != null)
            {
                this.setAdapter(e);

                Control.ItemClick += clicked;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == ActiveSearchListView.ItemsProperty.PropertyName)
            {
                var adapter = ((ActiveSearchDataSourceAdapter)Control.GetAdapter());

                // The index only advances when the row is kept, because RemoveAt shifts the next
                // row into slot i.
                for (int i = 0; i < adapter.Items.Count; )
                {
                    var user = ((UserWrapper)adapter.GetItem(i)).user;
                    bool kept = false;
                    foreach (UserV1 it in this.Element.Items)
                    {
                        if (it.Id == user.Id)
                        {
                            kept = true;
                            break;
                        }
                    }
                    if (!kept)
                    {
                        adapter.Items.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }

                // Holds the user ids that survived the removal pass; an id seen twice is added
                // once, so duplicates don't throw.
                var map = new System.Collections.Generic.Dictionary<int, int>();
                foreach (UserWrapper it in adapter.Items)
                {
                    if (!map.ContainsKey(it.user.Id))
                    {
                        map.Add(it.user.Id, 1);
                    }

                }
                int index = -1;
                // Cast is deferred, so each FirstOrDefault below scans adapter.Items as it is at
                // that moment, including rows inserted earlier in this loop.
                var adapterItems = adapter.Items.Cast<UserWrapper>();
                foreach (UserV1 user in this.Element.Items)
                {
                    index++;
                    if (map.ContainsKey(user.Id))
                    {
                        UserWrapper find_user =  adapterItems.FirstOrDefault(x => x.user.Id == user.Id);
                        // A known user's stored object is replaced only when IsOnline differs;
                        // other changed fields leave the row as it is.
                        if (find_user != default(UserWrapper) && find_user.user.IsOnline != user.IsOnline)
                        {
                            find_user.user = user;
                        }

                    }
                    else
                    {
                        // Example: rows [A, B, C] and new Items [B, D, C]. The first pass removes
                        // A, giving [B, C]. D is then inserted at index 1, giving [B, D, C].
                        adapter.Add(index, new UserWrapper(user));
                    }
                }


                adapter.NotifyDataSetChanged(); 
            }
        }

        private void clicked(object sender, RadListView.ItemClickEventArgs e)
        {

            var adap = ((ActiveSearchDataSourceAdapter)Control.GetAdapter());
            var user = ((UserWrapper)adap.GetItem(e.P0)).user;
            this.Element.NotifyItemSelected(user);

        }

        private void headerclicked(object sender, System.EventArgs eventArgs)
        {
            this.Element.NotifyHeaderClicked();
        }


    }
}
