/*
 * Renders a Xamarin.Forms comment list as a Telerik RadListView on Android. OnElementChanged
 * creates the native list once, then setAdapter builds a CommentListDataSourceAdapter from the
 * element and installs a header (setHeader) and a swipe behavior with its listener. After that,
 * OnElementPropertyChanged keeps the native list in step with the element: header text and image
 * are refreshed in place, new Items are merged into the existing rows by id, and DeletedItemsIds
 * removes rows. The element's ScrolledToEnd event is passed to the native list, and header taps
 * are passed back to the element's Notify methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Telerik.Widget.List;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TorteZa.Droid.CustomRenderer;
using View = Android.Views.View;
using AndroidApp = Android.App.Application;
using Uri = Android.Net.Uri;
using TorteZa.Helpers;
using TorteZa.Models;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Models.PageModels;

[assembly: ExportRenderer(typeof(TorteZa.Views._ListViews.CommentListView), typeof(CommentListViewRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class CommentListViewRenderer : ViewRenderer<TorteZa.Views._ListViews.CommentListView, RadListView>
    {
        /// <summary>
        /// Sentinel far below any screen coordinate; ControlOnTouch treats any value under -90000
        /// as "no previous move recorded".
        /// </summary>
        double lastY = -100000;
        /// <summary>
        /// MinValue makes the first move look more than 200 ms old.
        /// </summary>
        DateTime lastMoved = DateTime.MinValue;

        /// <summary>
        /// Kept so that a header property change can update the texts and image without inflating
        /// the header again; null until setHeader has run.
        /// </summary>
        ImageView headerImageView;
        TextView headerTextView;

        void Element_ScrolledToEnd(object sender, EventArgs e)
        {
            Control.ScrollToEnd();
        }
        /// <summary>
        /// Needs Control to exist already, because every step uses it; the header is installed
        /// before the adapter is set on the list.
        /// </summary>
        public void setAdapter(ElementChangedEventArgs<TorteZa.Views._ListViews.CommentListView> e)
        {
            CommentListDataSourceAdapter adapter = new CommentListDataSourceAdapter(Forms.Context as Activity, e.NewElement, Control, base.Element);
            setHeader(e.NewElement);

            Control.SetAdapter(adapter);
            SwipeExecuteBehavior behavior = new SwipeExecuteBehavior();
            Control.AddBehavior(behavior);
            CommentSwipeExecuteListener swipeExecuteListener = new CommentSwipeExecuteListener(adapter, Control, Element);
            // Bounds the swipe to -400 on the start side and 0 on the end side; AutoDissolve is
            // turned off for swiped rows.
            behavior.SwipeLimitStart = -400;
            behavior.SwipeLimitEnd = 0;
            behavior.AutoDissolve = false;
            behavior.AddListener(swipeExecuteListener);
        }
        /// <summary>
        /// Inflates a new header view on each call and replaces Control.HeaderView with it; the
        /// click handlers go onto the new views.
        /// </summary>
        public void setHeader(TorteZa.Views._ListViews.CommentListView NewElement)
        {
            View view = LayoutInflater.From(Forms.Context).Inflate(Resource.Layout.CommentListViewHeaderTemplate, Control, false);
            
            headerTextView = (TextView)view.FindViewById(Resource.Id.lblHeader);
            headerImageView = (ImageView)view.FindViewById(Resource.Id.ivAva);
            
            // The avatar is made square with the display width as both sides, e.g. a 1080 px wide
            // display gives a 1080 x 1080 image, cropped to fill.
            var width = XLabs.Platform.Device.AndroidDevice.CurrentDevice.Display.Width;
            
            headerImageView.LayoutParameters.Width = width;
            headerImageView.LayoutParameters.Height= width;
            headerImageView.SetScaleType(ImageView.ScaleType.CenterCrop);
            
            // Looks up the typeface by file name in the shared RenderHelper cache, and loads and
            // stores it from assets only on a miss.
            Typeface headerFont = RenderHelper.TypefaceCache.ContainsKey("8422.otf") ? RenderHelper.TypefaceCache["8422.otf"] : null;
            if (headerFont == null) { headerFont = Typeface.CreateFromAsset(Forms.Context.Assets, "8422.otf"); RenderHelper.TypefaceCache["8422.otf"] = headerFont; }
            
            headerTextView.Typeface = headerFont;
            headerTextView.Text = NewElement.Header;
           
            RenderHelper.assignImage(headerImageView, Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, NewElement.HeaderImage);
            
            Control.HeaderView = view;
            headerTextView.Click += headerControlClicked;
            headerImageView.Click += headerPhotoClicked;
            
        }
        protected override void OnElementChanged(ElementChangedEventArgs<TorteZa.Views._ListViews.CommentListView> e)
        {
            base.OnElementChanged(e);
            
            // The native list is created only once; later element changes reuse it.
            if (Control == null)
            {
                RadListView list = new RadListView(Forms.Context);
                SetNativeControl(list);
            }
            if (e.NewElement != null)
            {
                // Subscribed for each new element, so that ScrolledToEnd scrolls the native list
                // to its last row.
                Element.ScrolledToEnd += Element_ScrolledToEnd;

                setAdapter(e);
            }
        }
        /// <summary>
        /// Slows manual drags. A move more than 200 ms after the last recorded one, or the first
        /// move, only records its position. A quicker move scrolls by a third of the distance from
        /// that recorded position and consumes the event; e.g. RawY 600 to 450 gives 150 / 3 = 50
        /// px. lastY and lastMoved are not updated in that branch, so later quick moves still
        /// measure from the same point.
        /// </summary>
        void ControlOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Move)
            {
                if (DateTime.Now.Subtract(lastMoved).TotalMilliseconds > 200 || lastY < -90000)
                {
                    lastMoved = DateTime.Now;
                    lastY = touchEventArgs.Event.RawY;
                }
                else
                {
                    double DragSpeedY = lastY - touchEventArgs.Event.RawY;
                    Control.ScrollBy(0, (int)(DragSpeedY / 3));
                    touchEventArgs.Handled = true;
                    return;
                }
            }
            touchEventArgs.Handled = false;
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == TorteZa.Views._ListViews.CommentListView.HeaderProperty.PropertyName
                || e.PropertyName == TorteZa.Views._ListViews.CommentListView.HeaderImageProperty.PropertyName)
            {
                // headerTextView is non-null once setHeader has run; before that, a header change
                // builds the whole header.
                if (headerTextView != null)
                {
                    headerTextView.Text = Element.Header;

                    RenderHelper.assignImage(headerImageView, Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, Element.HeaderImage);
                }
                else
                {
                    setHeader(Element);
                }
            }
            else if (e.PropertyName == TorteZa.Views._ListViews.CommentListView.ItemsProperty.PropertyName)
            {
                // Merges Items into the adapter's rows by position instead of rebuilding them, so
                // existing rows keep their place. existingElements holds only the ids present
                // before the merge; ids inserted during the loop are not in it.
                CommentListDataSourceAdapter adapter = (CommentListDataSourceAdapter)Control.GetAdapter();

                Dictionary<string, int> existingElements = new Dictionary<string, int>();

                foreach (CommentWrapper item in adapter.Items)
                {
                    existingElements[item.comment.id] = 1;
                }

                // SCROLL_TO ends as the index of the last inserted row, or -1 if nothing was
                // inserted. Example: with rows [a, b] and Items [a, c, b], a matches at 0, c is
                // new and is inserted at 1, and b then matches at 2, so the list scrolls to 1.
                int i = -1; int SCROLL_TO = -1;

                foreach (Comment item in Element.Items)
                {
                    i++;

                    // Compares by position. An incoming item that matches by id or tempid keeps
                    // its row and gets new data when its id or MesDateTime differs (the server's
                    // copy of a local one has its id and CommentId).
                    CommentWrapper itemCS = Control.GetAdapter().ItemCount > i ? (CommentWrapper)adapter.GetItem(i) : null;

                    if (itemCS != null)
                    {
                        if (existingElements.ContainsKey(item.id) || (itemCS != null && itemCS.comment.id.Equals(item.tempid)))
                        {
                            // The row at i may be another comment's (one before this left the
                            // list): this comment's own row further down is then moved here
                            // rather than that one being overwritten.
                            if (!itemCS.comment.id.Equals(item.id) && !itemCS.comment.id.Equals(item.tempid))
                            {
                                CommentWrapper own = adapter.Items.Cast<CommentWrapper>().Skip(i).FirstOrDefault(w => w.comment.id.Equals(item.id));
                                if (own != null)
                                {
                                    adapter.Remove(own);
                                    adapter.Add(i, own);
                                    itemCS = own;
                                }
                            }
                            if (item.MesDateTime != itemCS.comment.MesDateTime || !item.id.Equals(itemCS.comment.id))
                            {
                                itemCS.comment = item;
                            }
                            continue;
                        }
                    }

                    // Reached when i is past the current rows or the row there does not belong to
                    // this comment; rows past the end of Items are not removed here.
                    adapter.Add(i, new CommentWrapper(item));
                    SCROLL_TO = i;
                }

                // One full refresh after all inserts and moves.
                adapter.NotifyDataSetChanged();

                if (SCROLL_TO > -1)
                {
                    Control.GetLayoutManager().ScrollToPosition(SCROLL_TO);
                }
            }
            else if (e.PropertyName == TorteZa.Views._ListViews.CommentListView.DeletedItemsIdsProperty.PropertyName)
            {
                CommentListDataSourceAdapter adapter = (CommentListDataSourceAdapter)Control.GetAdapter();

                // Rows are matched by CommentId, not id. After a removal, i is stepped back so
                // that the row which moved into index i is checked too.
                for (int i = 0; i < adapter.ItemCount; i++)
                {
                    CommentWrapper item = (CommentWrapper)adapter.GetItem(i);

                    if (Element.DeletedItemsIds.Contains(item.comment.CommentId))
                    {
                        adapter.Remove(item);
                        i--;
                    }
                }
                adapter.NotifyDataSetChanged();
            }
        }
        /// <summary>
        /// Passes the clicked position to the element as a string.
        /// </summary>
        void clicked(object sender, RadListView.ItemClickEventArgs e)
        {
            Element.NotifyItemSelected(e.P0.ToString());
        }

        void headerAvatarClicked(object sender, EventArgs eventArgs)
        {
            Element.NotifyHeaderAvatarClicked();
        }

        void headerControlClicked(object sender, EventArgs eventArgs)
        {
            Element.NotifyHeaderControlClicked();
        }
        void headerPhotoClicked(object sender, EventArgs eventArgs)
        {
            Element.NotifyHeaderPhotoClicked();
        }

    }
}
