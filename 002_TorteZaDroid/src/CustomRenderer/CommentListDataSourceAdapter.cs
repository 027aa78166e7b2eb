/*
 * Feeds the comments of a photo into a Telerik RadListView. Each Comment is wrapped as a Java
 * object, and its view type picks one of two message row layouts. Each row is then bound with the
 * author's name and time, plus either HTML text or a sticker image. Holders are built once and
 * reused, so the handler attached in OnCreateItemViewHolder reads the current comment from the
 * name view's Tag, which OnBindItemViewHolder sets. Author taps go back to the CommentListView
 * through NotifyPersonClicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Com.Telerik.Widget.List;
using TorteZa.Droid.Helpers;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._ListViews;

namespace TorteZa.Droid.CustomRenderer
{
    /// <summary>
    /// Adapter for the comments under a photo. Comments are shown in the message rows: a text
    /// comment (type 0) or a sticker (type 1), with the author's name and time below. A tap on the
    /// name opens the author's profile; a comment the server has not stored yet is faded.
    /// </summary>
    public class CommentListDataSourceAdapter : ListViewDataSourceAdapter
    {
        public RadListView lv;
        /// <summary>
        /// The Forms view that author taps are reported to.
        /// </summary>
        public CommentListView element;

        public CommentListDataSourceAdapter(Activity context, CommentListView view, RadListView lv, CommentListView element)
            : base(wrap(view.Items.ToList()))
        {
            this.lv = lv;
            this.element = element;
        }

        /// <summary>
        /// Builds a new list with one CommentWrapper per comment, in the same order; an empty input
        /// gives an empty list.
        /// </summary>
        public static IList wrap(IList<Comment> c)
        {
            List<CommentWrapper> r = new List<CommentWrapper>();
            foreach (Comment comment in c)
            {
                r.Add(new CommentWrapper(comment));
            }
            return r;
        }

        public override int GetItemViewType(Java.Lang.Object p0)
        {
            // A null or empty MesHtml gives type 0 and any other value gives 1;
            // OnCreateItemViewHolder inflates a different layout for each type.
            return string.IsNullOrEmpty(((CommentWrapper)p0).comment.MesHtml) ? 0 : 1;
        }

        public override ListViewHolder OnCreateItemViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(viewType == 0 ? Resource.Layout.toolbar_message_to_list_item_view : Resource.Layout.toolbar_message_from_list_item_view, parent, false);
            var holder = new MessagesDataSourceAdapter.MessageViewHolder(itemView);

            string fontFile = "8422.otf";
            // The typeface is loaded from assets only for the first holder that needs it and is
            // then taken from the shared cache.
            var font = RenderHelper.TypefaceCache.ContainsKey(fontFile) ? RenderHelper.TypefaceCache[fontFile] : null;
            if (font == null)
            {
                font = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, fontFile);
                RenderHelper.TypefaceCache[fontFile] = font;
            }

            // Comments have no date headers.
            holder.rightNameDatetimeView.Visibility = ViewStates.Gone;
            holder.leftNameDatetimeView.Typeface = font;
            // Subscribed once per holder, not on every bind, so recycled rows do not stack
            // handlers.
            holder.leftNameDatetimeView.Click += authorClicked;
            if (holder.messageTextView != null)
            {
                holder.messageTextView.Typeface = font;
                // Lets links in the HTML text respond to taps.
                holder.messageTextView.MovementMethod = LinkMovementMethod.Instance;
            }
            return holder;
        }

        public override void OnBindItemViewHolder(ListViewHolder holder, Java.Lang.Object entity)
        {
            var commentHolder = (MessagesDataSourceAdapter.MessageViewHolder)holder;
            var comment = ((CommentWrapper)entity).comment;

            commentHolder.leftNameDatetimeView.Text = comment.AuthorName + ", " + comment.MesDateTime;
            // authorClicked reads the comment back from the Tag.
            commentHolder.leftNameDatetimeView.Tag = entity;

            // The id stays the temp id until the server has stored the comment.
            float alpha = comment.id.Equals(comment.tempid) ? 0.3f : 1f;
            // A layout without a text view is bound as a sticker instead.
            if (commentHolder.messageTextView != null)
            {
                commentHolder.messageTextView.TextFormatted = Html.FromHtml(comment.MesText, new ChatImageGetter(), new ChatTagHandler() { BackPageType = typeof(PhotoCommentsTelerikScreenViewModel), BackPageParam = BaseViewModel.GetScreenParameter });
                commentHolder.messageTextView.Alpha = alpha;
            }
            else
            {
                // The sticker resource name is the prefix followed by MesImage, so MesImage
                // "a.png" reads "TorteZa.Images.Stickers.a.png".
                commentHolder.messageStickerView.SetImageBitmap(BitmapFactory.DecodeStream(RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.Stickers." + comment.MesImage)));
                commentHolder.messageStickerView.Alpha = alpha;
            }
        }

        private void authorClicked(object sender, EventArgs e)
        {
            // The sender is the name view, whose Tag holds the wrapper it was last bound to.
            element.NotifyPersonClicked(((CommentWrapper)((View)sender).Tag).comment.AuthorId);
        }
    }
}
