/*
 * Android renderer for the gift grid. It creates a Telerik RadListView laid out as a vertical grid
 * and fills it through GiftGridDataSourceAdapter. It turns a tile click back into the selected
 * gift number on the Forms element. The adapter is rebuilt from the element's Items each time a
 * new element is attached.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.OS;
using TorteZa;
using TorteZa.Droid;
using TorteZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TorteZa.Views._ListViews;
using Com.Telerik.Widget.List;
using Android.Support.V7.Widget;
using XLabs.Platform.Device;
using TorteZa.Helpers;
using TorteZa.ViewModels;
using TorteZa.Models;

[assembly: ExportRenderer(typeof(GiftGridListView), typeof(TorteZa.Droid.CustomRenderer.GiftGridListViewRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    // Вывод коллекции подарков
    public class GiftGridListViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<GiftGridListView, RadListView>
    {
        public void setAdapter(ElementChangedEventArgs<GiftGridListView> e)
        {
            // A fresh adapter replaces any earlier one, so the grid shows the Items of the element
            // being attached at this moment.
            var adapter = new GiftGridDataSourceAdapter((Forms.Context as Activity), e.NewElement, this.Control);
            Control.SetAdapter(adapter);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<GiftGridListView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                var list = new RadListView(Xamarin.Forms.Forms.Context);
                // Constant.RowLength sets the number of columns. The grid scrolls vertically and
                // is not reversed.
                var llm = new GridLayoutManager(Xamarin.Forms.Forms.Context,Constant.RowLength, LinearLayoutManager.Vertical, false);
                list.SetLayoutManager(llm);

                SetNativeControl(list);
            }

            if (e.OldElement != null)
            {
                // The handler is detached when the old element goes. When a renderer is reattached
                // it is then subscribed only once, and each click is reported once.
                Control.ItemClick -= clicked;
            }
            if (e.NewElement != null)
            {
                setAdapter(e);
                Control.ItemClick += clicked;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        private void clicked(object sender, RadListView.ItemClickEventArgs e)
        {
            // The adapter item at the clicked position is the boxed gift number, which is unboxed
            // back to int for the element.
            Element.NotifyItemSelected(((Java.Lang.Integer)((ListViewAdapter)Control.GetAdapter()).GetItem(e.P0)).IntValue());
        }

        private void headerclicked(object sender, EventArgs eventArgs)
        {
            Element.NotifyHeaderClicked();
        }
    }
}
