/*
 * Renders the Forms MessageListView as a Telerik RadListView backed by MessagesDataSourceAdapter.
 * When an element is attached, the renderer creates the native list if needed, adds the header
 * button, builds the adapter from the element's items and scrolls to the end. Later changes to the
 * element's Items are merged into the existing adapter instead of rebuilding it, and the list
 * scrolls to the last inserted message. Item and header clicks go back to the element. The clicked
 * position is kept in a static field shared by every renderer, so a reattached list can scroll
 * near it.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Com.Telerik.Widget.List;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime;
using TorteZa;
using TorteZa.Droid.CustomRenderer;
using TorteZa.Models;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels;
using TorteZa.Views;
using TorteZa.Views._ListViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Views.View;

[assembly: ExportRenderer(typeof(MessageListView), typeof(MessageListViewRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MessageListViewRenderer : ViewRenderer<MessageListView, RadListView>
    {

        /// <summary>
        /// Replaces any existing adapter with one built from the new element's current items, then
        /// jumps to the last item.
        /// </summary>
        public void setAdapter(ElementChangedEventArgs<MessageListView> e)
        {
            var adapter = new MessagesDataSourceAdapter(Xamarin.Forms.Forms.Context as Android.App.Activity, e.NewElement, this.Control);

            this.Control.SetAdapter(adapter);
            this.Control.ScrollToEnd();

        }

        private static Bitmap imageMoreBitmap;
        /// <summary>
        /// Static, so the position survives the renderer being recreated. A value of -1 means
        /// nothing has been clicked yet.
        /// </summary>
        static int lastPosition = -1;

        /// <summary>
        /// While the view model offers older messages, the list's header is a button that asks
        /// for them.
        /// </summary>
        public void setHeader(MessageListView NewElement)
        {
            if (NewElement == null || NewElement.Header.Equals(""))
                return;
            headerButton = new Android.Widget.ImageButton(Xamarin.Forms.Forms.Context);
            headerButton.SetImageBitmap(ImageMoreBitmap);
            headerButton.Click += headerclicked;
            Control.HeaderView = headerButton;
        }

        private Android.Widget.ImageButton headerButton;

        /// <summary>
        /// Decoded on first use and then shared by every renderer instance.
        /// </summary>
        private static Bitmap ImageMoreBitmap
        {
            get
            {
                if (imageMoreBitmap == null)
                {
                    System.IO.Stream stream = RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.icons.moreicon.png");
                    imageMoreBitmap = Android.Graphics.BitmapFactory.DecodeStream(stream);

                }
                return imageMoreBitmap;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<MessageListView> e)
        {

            base.OnElementChanged(e);

            if (Control == null)
            {
                var listView = new RadListView(Xamarin.Forms.Forms.Context);       
                SetNativeControl(listView);
            }

            // Passes Element rather than e.NewElement. setHeader returns early when that is null
            // or its Header is empty.
            if (Control != null)
            {
                setHeader(Element);
            }

            // Detaching here before re-adding below keeps the click handler from being attached
            // twice when a new element arrives.
            if (e.OldElement != null)
            {
                this.Control.ItemClick -= this.clicked;
            }
            if (e.NewElement != null)
            {
                setAdapter(e);

                this.Element.ScrolledToEnd += Element_ScrolledToEnd;
                this.Control.ItemClick += this.clicked;
                // Scrolls to one before the last clicked position, so a click on position 5 brings
                // back position 4.
                if (lastPosition > -1)
                    Control.ScrollToPosition (lastPosition-1);
            }
        }

        private void Element_ScrolledToEnd(object sender, EventArgs e)
        {
            Control.ScrollToEnd();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == MessageListView.HeaderProperty.PropertyName)
            {
                // Adds the header only once. If a header button already exists, a later non-empty
                // Header change leaves it as it is.
                if (!this.Element.Header.Equals("") && this.headerButton == null)
                {

                    setHeader(Element);
                    return;
                }
            }

            if (e.PropertyName == MessageListView.ItemsProperty.PropertyName)
            {
                // Merges Items by position against the adapter's current wrappers. Entries are
                // only inserted or updated in place here, never removed.
                var adapter = (MessagesDataSourceAdapter)Control.GetAdapter();
                // The id set is taken before any insert, so a message added in this pass does not
                // count as shown for later positions.
                Dictionary<string, int> shownMessageIds = new Dictionary<string, int>();
                foreach (MessageWrapper mw in adapter.Items)
                {
                    shownMessageIds[mw.msg.id] = 1;
                }

                int index = -1;
                int IndexOfLastAdded = -1;
                foreach (Message msg in this.Element.Items)
                {
                    index++;
                    MessageWrapper mw = ((Control.GetAdapter().ItemCount > index) ? (MessageWrapper)adapter.GetItem(index) : null);
                    // Inserts a new wrapper when the position is past the adapter's end. It also
                    // inserts when the message's id has not been shown and the wrapper there is
                    // not the copy whose id equals this message's tempid. For example, with
                    // adapter [A, B] and items [A, B, C], C finds no wrapper at index 2 and is
                    // inserted there.
                    if (mw == null || ((!shownMessageIds.ContainsKey(msg.id)) && !mw.msg.id.Equals(msg.tempid)))
                    {
                        adapter.Add(index, new MessageWrapper(msg));
                        IndexOfLastAdded = index;
                        continue;
                    }
                    else
                    {
                        // A known message is refreshed only when its read state or time has
                        // changed. Replacing msg lets the temporary copy take on the real
                        // message's data.
                        if ((msg.IsRead == mw.msg.IsRead) && (msg.MesDateTime == mw.msg.MesDateTime) )
                            continue;
                        else
                        {
                            mw.msg = msg;
                        }
                    }
                    
                }
                // Refreshes the whole list once, after all inserts and updates are done.
                adapter.NotifyDataSetChanged();

                bool IsScrolledDone = false;
                try
                {
                    // Tries one position past the last inserted index first; if the control
                    // throws, the fallback below scrolls to the index itself. With
                    // IndexOfLastAdded 2, that is position 3, then 2.
                    if (IndexOfLastAdded > -1)
                    {
                        Control.ScrollToPosition(IndexOfLastAdded + 1);
                        IsScrolledDone = true;
                    }
                }
                catch (System.Exception)
                {
                }

                if (!IsScrolledDone && IndexOfLastAdded > -1)
                {
                    try
                    {
                        Control.ScrollToPosition(IndexOfLastAdded);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the clicked position for a later reattachment and hands it to the element as a
        /// string.
        /// </summary>
        private void clicked(object sender, Telerik.Widget.List.RadListView.ItemClickEventArgs e)
        {
            lastPosition = e.P0;
            Element.NotifyItemSelected(e.P0.ToString());
        }
        private void headerclicked(object sender, System.EventArgs eventArgs)
        {
            this.Element.NotifyHeaderClicked();
        }
    }
}
