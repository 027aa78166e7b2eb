/*
 * Adapts a list of chats for a Telerik RadListView by wrapping each Chat in a Java-side
 * ChatWrapper. GetItemViewType sorts rows by online state and sticker, and OnCreateItemViewHolder
 * inflates the matching layout. It adds the shared icons, sets cached fonts and scales sizes by
 * AppHelper.FontX. OnBindItemViewHolder fills a ChatViewHolder from the chat on every bind,
 * setting the text, the unread badge, the row tint, the sticker or message, and the avatar. The
 * renderer edits Items in place and reads AvaWidth to tell avatar taps from row taps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteZa.Droid;
using Xamarin.Forms;
using Android.Views;
using Android.Widget;
using Android.Text;
using TorteZa.Droid.Helpers;
using Android.Graphics;
using Android.App;
using Android.Text.Method;
using TorteZa.Views._ListViews;
using TorteZa.ViewModels.ChatPages;
using Com.Telerik.Widget.List;
using System.Collections;
using TorteZa.Models.ElraTor;
using View = Android.Views.View;
using WebView = Android.Webkit.WebView;

namespace TorteZa.Droid.CustomRenderer
{
    class ChatsDataSourceAdapter : ListViewDataSourceAdapter
    {
        private readonly Activity context;
        public static Dictionary<ImageView, EventHandler> dicImage2Handler = new Dictionary<ImageView, EventHandler>();
        public ChatListLoadListener loadListener;
        public LoadOnDemandBehavior loadOnDemandBehavior;
        /// <summary>
        /// Scaled avatar width in pixels, taken from the last created view holder; 100 is used
        /// until one has been created.
        /// </summary>
        public int AvaWidth = 100;
        public IList<ChatWrapper> tableItems = new List<ChatWrapper>();
        public RadListView lv;
        public ChatListView element;
        /// <summary>
        /// The element's items are wrapped once here; later changes come from the renderer editing
        /// Items.
        /// </summary>
        public ChatsDataSourceAdapter(Activity context, ChatListView view,RadListView lv) : base(wrap(view.Items.ToList()))
        {
            this.context = context;
            this.element = view;
            this.lv = lv;
        }

        static Bitmap imageOnlineBitmap;
        static Bitmap imageUcountBitmap;
        /// <summary>
        /// Decoded from an embedded resource on first use and then shared by every adapter, since
        /// the field is static.
        /// </summary>
        private static Bitmap ImageOnlineBitmap
        {
            get
            {
                if (imageOnlineBitmap == null)
                {
                    imageOnlineBitmap = BitmapFactory.DecodeStream(RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.Onlain.png"));
                }
                return imageOnlineBitmap;
            }
        }
        private static Bitmap ImageUcountBitmap
        {
            get
            {
                if (imageUcountBitmap == null)
                {
                    imageUcountBitmap = BitmapFactory.DecodeStream(RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.icons.neprochitannoe.png"));
                }
                return imageUcountBitmap;
            }
        }

        /// <summary>
        /// The list rows must be Java objects (GetItemViewType receives Java.Lang.Object), so each
        /// Chat is wrapped in a ChatWrapper, keeping the order.
        /// </summary>
        public static IList wrap(IList<Chat> c)
        {
            try
            {
                List<ChatWrapper> ret = new List<ChatWrapper>();
                foreach (Chat it in c)
                {
                    ret.Add(new ChatWrapper(it));
                }
                return ret;
            }
            catch (System.Exception ex) 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "wrap", Description = ex.Message, IsClickable = false });
                }); 
                return null;
            }
        }

        /// <summary>
        /// Online chats map to types 0 to 2 and offline chats to 3 to 5. Within each group a
        /// sticker picks the highest value. On an exception, type 0 is returned.
        /// </summary>
        public override int GetItemViewType(Java.Lang.Object p0)
        {
            try {
                Chat cs = ((ChatWrapper)p0).chat;
                bool hasLastMsg = !string.IsNullOrEmpty(cs.LastMsgHtml);
                // hasLastMsg is forced to false, so only types 0, 2, 3 and 5 are produced.
                hasLastMsg = false;
                if (cs.ContactOnline)
                {
                    return cs.Sticker != null ? 2 : (hasLastMsg ? 1 : 0);
                }
                else
                {
                    return cs.Sticker != null ? 5 : (hasLastMsg ? 4 : 3);
                }
            }
            catch (System.Exception ex) 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "GetItemViewType", Description = ex.Message, IsClickable = false });
                }); 
                return 0;
            }
        }

        public override void OnBindItemViewHolder(ListViewHolder holder, Java.Lang.Object entity)
        {
            try
            {

                var viewHolder = (ChatViewHolder)holder;
                Chat chat = ((ChatWrapper)entity).chat;
                viewHolder.contactNameView.Text = chat.ContactNameWithAge;

                viewHolder.statusTextView.Text = chat.Status;

                viewHolder.txtMessagesCount.Text = chat.UCount.ToString();
                // Both badge views use Invisible instead of Gone, so they keep their space and the
                // row layout doesn't shift when the count reaches zero.
                var bshow = chat.UCount > 0;
                viewHolder.txtMessagesCount.Visibility = bshow ? ViewStates.Visible : ViewStates.Invisible;
                viewHolder.imgMessagesCount.Visibility = bshow ? ViewStates.Visible : ViewStates.Invisible;

                if (bshow)
                {
                    viewHolder.Layout1.SetBackgroundColor(Android.Graphics.Color.Rgb(226, 235, 213));
                }
                else
                {
                    viewHolder.Layout1.SetBackgroundColor(Android.Graphics.Color.White);
                }

                if (chat.Sticker != null)
                {
                    RenderHelper.assignImage(viewHolder.stickerView, context, chat.Sticker);
                }
                else
                {
                    // The HTML form is used when present, otherwise the plain text. Both go
                    // through the HTML parser with the chat image getter and tag handler.
                    viewHolder.lastMsgTextView.TextFormatted = Html.FromHtml(
                        string.IsNullOrEmpty(chat.LastMsgHtml) ? chat.LastMsgText : chat.LastMsgHtml,
                        new ChatImageGetter(),
                        new ChatTagHandler { BackPageType = typeof(ChatsTelerikScreenViewModel) });
                }

                // The avatar is loaded only for rows with ContactAge of 0 or more; other rows get
                // null, the same rows whose taps are ignored.
                RenderHelper.assignImage(viewHolder.contactAvaView, context, chat.ContactAge >= 0 ? chat.LastMsgContactAva : null);
                viewHolder.contactAvaView.Tag = entity;

                // Sticker layouts may have no lastMsgTextView, so the field can be null here.
                if (viewHolder.lastMsgTextView != null)
                {
                    viewHolder.lastMsgTextView.Tag = entity;
                }

            }
            catch (System.Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "OnBindItemViewHolder", Description = ex.Message, IsClickable = false });
                }); 
            }
        }


        /// <summary>
        /// Runs once per inflated row view, so the scaling below is applied to each new view
        /// exactly once.
        /// </summary>
        public override ListViewHolder OnCreateItemViewHolder(ViewGroup parent, int viewType)
        {
            try
            {
                LayoutInflater inflater = LayoutInflater.From(parent.Context);
                View holderView;

                // Types 3 and above are offline layouts and skip the online icon. Type 5 takes the
                // sticker layout, type 3 the first plain one, and anything else the third.
                if (viewType >= 3)
                {
                    holderView = inflater.Inflate(viewType == 5 ? Resource.Layout.ChatListRenderOffOfflineSticker :
                        (viewType == 3 ? Resource.Layout.ChatListRenderOffOffline : Resource.Layout.ChatListRenderOfOffline), parent, false);
                }
                else
                {
                    // Online types mirror the offline choice (2 sticker, 0 and 1 plain), and only
                    // these get the online icon.
                    holderView = inflater.Inflate(viewType == 2 ? Resource.Layout.ChatListRenderOffOfflineSticker : (viewType == 0 ? Resource.Layout.ChatListRenderOffOffline : Resource.Layout.ChatListRenderOfOffline), parent, false);
                    holderView.FindViewById<ImageView>(Resource.Id.imgOnline).SetImageBitmap(ImageOnlineBitmap);
                }
                holderView.FindViewById<ImageView>(Resource.Id.imgMessagesCount).SetImageBitmap(ImageUcountBitmap);


                // Each font is loaded from assets once and stored in RenderHelper.TypefaceCache
                // under its file name, so later holders reuse it.
                Typeface fontfamily2 = RenderHelper.TypefaceCache.ContainsKey("8422.otf") ? RenderHelper.TypefaceCache["8422.otf"] : null;
                if (fontfamily2 == null)
                {
                    fontfamily2 = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "8422.otf");
                    RenderHelper.TypefaceCache["8422.otf"] = fontfamily2;
                }
                Typeface fontfamily = RenderHelper.TypefaceCache.ContainsKey("8423.otf") ? RenderHelper.TypefaceCache["8423.otf"] : null;
                if (fontfamily == null)
                {
                    fontfamily = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "8423.otf");
                    RenderHelper.TypefaceCache["8423.otf"] = fontfamily;
                }

                float width_scale = (float)AppHelper.FontX;
                TextView contactNameView = holderView.FindViewById<TextView>(Resource.Id.contactNameView);
                ImageView contactAvaView = holderView.FindViewById<ImageView>(Resource.Id.contactAvaView);
                TextView statusTextView = holderView.FindViewById<TextView>(Resource.Id.status);
                LinearLayout Layout1 = holderView.FindViewById<LinearLayout>(Resource.Id.Layout1);
                ImageView imgOnline = holderView.FindViewById<ImageView>(Resource.Id.imgOnline);
                ImageView imgMessagesCount = holderView.FindViewById<ImageView>(Resource.Id.imgMessagesCount);
                TextView txtMessagesCount = holderView.FindViewById<TextView>(Resource.Id.txtMessagesCount);

                // The avatar, name and row heights get an extra factor of 1.3. With FontX 1.0, a
                // 100 px avatar becomes 130 px, and the badge icon is scaled by FontX alone.
                contactAvaView.LayoutParameters.Width = (int)(contactAvaView.LayoutParameters.Width * width_scale*1.3);
                contactAvaView.LayoutParameters.Height = (int)(contactAvaView.LayoutParameters.Height * width_scale*1.3);
                imgMessagesCount.LayoutParameters.Height = (int)(imgMessagesCount.LayoutParameters.Height * width_scale);
                imgMessagesCount.LayoutParameters.Width = (int)(imgMessagesCount.LayoutParameters.Width * width_scale);
                contactNameView.LayoutParameters.Height = (int)(contactNameView.LayoutParameters.Height * width_scale*1.3);

                holderView.LayoutParameters.Height = (int)(holderView.LayoutParameters.Height * width_scale*1.3);
                Layout1.LayoutParameters.Height = (int)(Layout1.LayoutParameters.Height * width_scale*1.3);

                // Types 2 and 5 are the sticker layouts; only the others get the two-line,
                // ellipsized message text with clickable links.
                if (viewType != 5 && viewType != 2)
                {
                    TextView lastMsgTextView = holderView.FindViewById<TextView>(Resource.Id.lastMsgTextView);
                    lastMsgTextView.Typeface = fontfamily2;
                    lastMsgTextView.SetLines(2);
                    lastMsgTextView.SetTextSize(Android.Util.ComplexUnitType.Px, lastMsgTextView.TextSize * width_scale);
                    lastMsgTextView.Ellipsize = TextUtils.TruncateAt.End;
                    lastMsgTextView.MovementMethod = LinkMovementMethod.Instance;
                }
                contactNameView.Typeface = fontfamily;
                statusTextView.Typeface = fontfamily2;
                contactNameView.SetTextSize(Android.Util.ComplexUnitType.Px, contactNameView.TextSize * width_scale);
                statusTextView.SetTextSize(Android.Util.ComplexUnitType.Px, statusTextView.TextSize * width_scale);
                txtMessagesCount.Typeface = fontfamily;
                txtMessagesCount.TextSize = (float)(14 * AppHelper.FontX);
                // Stores the scaled avatar width for the renderer's tap test; it stays the same
                // for every holder while FontX doesn't change.
                AvaWidth = contactAvaView.LayoutParameters.Width;


                return new ChatViewHolder(holderView);
            } 
            catch (System.Exception ex) 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<global::Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "OnCreateItemViewHolder", Description = ex.Message, IsClickable = false });
                }); 
                return null;
            }
        }

        /// <summary>
        /// Uses the ContactId as the row id, so a contact keeps its id when its row moves;
        /// positions past the end give -1.
        /// </summary>
        public override long GetItemId(int position)
        {
            if (position < this.Items.Count)
            {
                return ((ChatWrapper)this.Items[position]).chat.ContactId;
            }
            return -1;
        }
        private void longclicked(object sender, View.LongClickEventArgs longClickEventArgs)
        {

        }

        private void touched(object sender, EventArgs eventArgs)
        {

        }

    }

    /// <summary>
    /// Looks up the row's child views once per holder. Views that a layout lacks, such as the
    /// message text in sticker layouts, stay null.
    /// </summary>
    internal class ChatViewHolder : ListViewHolder
    {
        public TextView statusTextView;
        public TextView contactNameView;
        public ImageView contactAvaView;
        public WebView lastMsgHtmlView;
        public TextView lastMsgTextView;
        public ImageView stickerView;
        public LinearLayout Layout1;
        public ImageView imgMessagesCount;
        public ImageView imgOnline;
        public TextView txtMessagesCount;
        public ChatViewHolder(View itemView) : base(itemView)
        {
            this.statusTextView = itemView.FindViewById<TextView>(Resource.Id.status);
            this.contactNameView = itemView.FindViewById<TextView>(Resource.Id.contactNameView);
            this.contactAvaView = itemView.FindViewById<ImageView>(Resource.Id.contactAvaView);
            this.stickerView = itemView.FindViewById<ImageView>(Resource.Id.stickerView);
            this.lastMsgTextView = itemView.FindViewById<TextView>(Resource.Id.lastMsgTextView);
            this.lastMsgHtmlView = itemView.FindViewById<WebView>(Resource.Id.lastMsgHtmlView);
            this.imgMessagesCount = itemView.FindViewById<ImageView>(Resource.Id.imgMessagesCount);
            this.txtMessagesCount = itemView.FindViewById<TextView>(Resource.Id.txtMessagesCount);
            this.imgOnline = itemView.FindViewById<ImageView>(Resource.Id.imgOnline);
            this.Layout1 = itemView.FindViewById<LinearLayout>(Resource.Id.Layout1);
        }
    }

    /// <summary>
    /// A Java-side holder for a Chat; its chat field is public so the renderer can replace the chat
    /// in place without replacing the row.
    /// </summary>
    class ChatWrapper : Java.Lang.Object
    {
        public Chat chat;
        public ChatWrapper(Chat chat)
        {
            this.chat = chat;
        }
    }
}
