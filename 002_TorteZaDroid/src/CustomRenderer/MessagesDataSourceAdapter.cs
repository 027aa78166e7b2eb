/*
 * Adapts chat Message objects to a Telerik RadListView. Messages are wrapped in MessageWrapper
 * objects and sorted into eight view types by three tests: whether they carry HTML, whether they
 * are the user's own, and whether they are read. OnCreateItemViewHolder uses the type to choose a
 * layout, colours, fonts and padding. OnBindItemViewHolder fills the holder with the time, a date
 * header and either formatted text or a sticker image. Before display, two kinds of message text
 * are rewritten in the model into a pca tag holding an image. GetItemId gives each message id a
 * stable number from a counter shared by all adapters.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Com.Telerik.Android.Common;
using Com.Telerik.Widget.List;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorteZa.Droid.Helpers;
using TorteZa.Models;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels;
using TorteZa.ViewModels.ChatPages;
using TorteZa.Views._ListViews;
using Xamarin.Forms.Platform.Android;
using XLabs.Platform.Device;
using static Android.Views.View;

namespace TorteZa.Droid.CustomRenderer
{
    public class MessagesDataSourceAdapter : ListViewDataSourceAdapter
    {
        private readonly Android.App.Activity context;
        public IList<MessageWrapper> tableItems = new List<MessageWrapper>();
        public RadListView lv;
        private MessageListView element;
        /// <summary>
        /// A static counter shared by every adapter, so numbers handed out by GetItemId do not
        /// repeat across adapters in one process.
        /// </summary>
        static int lastMsgId = 1;

        private int DisplayHeight;
        private int DisplayWidth;
        private int SquareHeightMiddle;
        private int SquareWidthMiddle;

        public MessagesDataSourceAdapter(Android.App.Activity context, MessageListView view, RadListView lv)
        : base(wrap(view.Items.ToList()))
        {

            this.context = context;

            this.SquareWidthMiddle = view.SquareWidthMiddle;
            this.SquareHeightMiddle = view.SquareHeightMiddle;
            this.DisplayWidth = view.DisplayWidth;
            this.DisplayHeight = view.DisplayHeight;

            element = view;

            this.lv = lv;
        }

        /// <summary>
        /// Each of these bitmaps is decoded from embedded resources on first access and then shared
        /// by all adapters.
        /// </summary>
        public static Bitmap MsgFromUnread
        {
            get
            {
                if (msgFromUnread == null)
                {
                    System.IO.Stream stream = RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.msgfromunread.png");
                    msgFromUnread = Android.Graphics.BitmapFactory.DecodeStream(stream);

                }
                return msgFromUnread;
            }
        }

        public static Bitmap Msgtounread
        {
            get
            {
                if (msgtounread == null)
                {
                    System.IO.Stream stream = RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.msgtounread.png");
                    msgtounread = Android.Graphics.BitmapFactory.DecodeStream(stream);

                }

                return msgtounread;
            }
        }

        public static System.Collections.IList wrap(IList<Message> c)
        {
            List<MessageWrapper> r = new List<MessageWrapper>(); 
            foreach(Message msg in c)
            {
                r.Add(new MessageWrapper(msg));
            };
            return r;
        }

        /// <summary>
        /// Holds the date of the previous bind, not of a message. It starts at MinValue, so the
        /// first bind never clears a date header.
        /// </summary>
        private DateTime lastMessageDate = DateTime.MinValue;


        /// <summary>
        /// The type is (HTML ? 4 : 0) + (someone else's ? 2 : 0) + (read ? 1 : 0). An own, read,
        /// plain message gives 1; an unread HTML message from someone else gives 6.
        /// OnCreateItemViewHolder treats types below 4 as text and the rest as stickers.
        /// </summary>
        public override int GetItemViewType(Java.Lang.Object p0)
        {

            var message1 = ((MessageWrapper)p0).msg;
    
            if (string.IsNullOrEmpty(message1.MesHtml))
            {
                if (message1.IsMyMessage)
                {
                    if (message1.IsRead)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    if (message1.IsRead)
                    {
                        return 3;
                    }
                    else
                    {
                        return 2;
                    }
                }
            }
            else
            {
                if (message1.IsMyMessage)
                {
                    if (message1.IsRead)
                    {
                        return 5;
                    }
                    else
                    {
                        return 4;
                    }
                }
                else
                {
                    if (message1.IsRead)
                    {
                        return 7;
                    }
                    else
                    {
                        return 6;
                    }
                }
            }
        }

        /// <summary>
        /// Matches two forms. One is the incoming form: the fixed phrase followed by a line break
        /// and &lt;a. The other is the form already rewritten below, with &lt;pca_. This way a
        /// rebind of a rewritten message is still recognised.
        /// </summary>
        private bool IsMessageImgLike(string msgMesText)
        {
            return msgMesText.Contains("Мне понравилась твоя фотография\r\n<a") || msgMesText.Contains("Мне понравилась твоя фотография <pca_");
        }

        public override void OnBindItemViewHolder(ListViewHolder holder, Java.Lang.Object entity)
        {
            var messageViewHolder = (MessageViewHolder)holder;
            var message = ((MessageWrapper)entity).msg;

            var msgMesText1 = message.MesText;
            var isMessageImgLike = IsMessageImgLike(msgMesText1);
            // Cuts the first <img ...> tag out of the text and takes the file name before .jpg as
            // the id. It then rewrites the model's MesText as the phrase plus <pca_id> wrapping
            // that tag. For example, <img style="x" src="/p/q/123.jpg"> gives id 123 and, with the
            // style part cut up to src=, becomes <img src="/p/q/123.jpg">. Any missing marker
            // throws inside the try and leaves the text as it was.
            if (isMessageImgLike)
            {
                try
                {
                    string idreceiverimage = "";
                    int idx1 = msgMesText1.IndexOf("<img");
                    string mesImage = msgMesText1.Substring(idx1);
                    int idx2 = mesImage.IndexOf(">");
                    mesImage = mesImage.Substring(0, idx2 + 1);

                    idreceiverimage = mesImage.Substring(0, mesImage.IndexOf(".jpg"));
                    idreceiverimage = idreceiverimage.Substring(idreceiverimage.LastIndexOf("/") + 1);

                    int styleEndIdx = mesImage.IndexOf("style=");
                    int width2Idx = mesImage.IndexOf("src=");
                    // Removes everything from style= up to src=, so the tag keeps its source but
                    // loses its style.
                    if (styleEndIdx > -1 && width2Idx > -1)
                    {
                        mesImage = mesImage.Substring(0, styleEndIdx) + mesImage.Substring(width2Idx);
                    }

                    message.MesText = "Мне понравилась твоя фотография <pca_" + idreceiverimage + ">" + mesImage + "</pca>";
                }
                catch (Exception) { }
            }

            // For a moderation notice, reads the id between # and the next double quote. It
            // replaces the whole anchor with a word and appends an image path, built from the id,
            // inside a pca tag.
            if (IsMessageCantModerate(msgMesText1))
            {
                try
                {
                    int idx1 = msgMesText1.IndexOf("<a");
                    int idx2 = msgMesText1.IndexOf("/a>");
                    int idx3 = msgMesText1.IndexOf("#") + 1;
                    int idx4 = msgMesText1.Substring(idx3).IndexOf("\"") + idx3;
                    string idpca = msgMesText1.Substring(idx3, idx4 - idx3);

                    // The id's first three character pairs become path segments: id abcdef12 gives
                    // ab, cd and ef. An id shorter than six characters throws, and the text is
                    // kept.
                    string s1 = idpca.Substring(0, 2);
                    string s2 = idpca.Substring(2, 2);
                    string s3 = idpca.Substring(4, 2);

                    string mesImage = $"//st.photos.example/690x590xR/{s1}/{s2}/{s3}/{idpca}.jpg";

                    // idx2 - idx1 + 3 spans from <a through the closing /a>, which is three
                    // characters long.
                    message.MesText = msgMesText1.Replace(msgMesText1.Substring(idx1, idx2 - idx1 + 3), "фотография ") + "<pca_" + idpca + ">" + "<img src='" + mesImage + "'/></pca>";
                }
                catch (Exception) { }
            }

            // A message whose id still equals its tempid is a local copy still carrying its
            // temporary id, and it is drawn at 30 percent opacity. The else branch restores full
            // opacity because holders are reused.
            if (message.id.Equals(message.tempid))
            {
                // Holders for sticker types have no messageTextView, because FindViewById returned
                // null there, so the sticker view takes the fade instead.
                if (messageViewHolder.messageTextView != null)
                {
                    messageViewHolder.messageTextView.Alpha = 0.3f;
                }
                else
                {
                    messageViewHolder.messageStickerView.Alpha = 0.3f;
                }
                messageViewHolder.leftNameDatetimeView.Alpha = 0.3f;
                messageViewHolder.rightNameDatetimeView.Alpha = 0.3f;

                // A temporary message bound on the same day as the previous bind loses its date
                // header. This changes the model's IsNewDate, so the header stays hidden on later
                // binds too.
                if (DateTime.Now.Date == lastMessageDate)
                {
                    message.IsNewDate = false;
                }
            }
            else
            {
                if (messageViewHolder.messageTextView != null)
                {
                    messageViewHolder.messageTextView.Alpha = 1f;
                }
                else
                {
                    messageViewHolder.messageStickerView.Alpha = 1f;
                }
                messageViewHolder.leftNameDatetimeView.Alpha = 1f;
                messageViewHolder.rightNameDatetimeView.Alpha = 1f;

            }

            lastMessageDate = DateTime.Now.Date;
            messageViewHolder.leftNameDatetimeView.Text = message.MesDateTime.ToString("HH:mm");
            // The date header uses the month-and-day pattern "M" of AppHelper.Culture. Otherwise
            // it is set to Gone, so it takes no space.
            if (message.IsNewDate)
            {
                var td = message.MesDateTime.ToString("M", TorteZa.AppHelper.Culture);

                messageViewHolder.rightNameDatetimeView.Text = td;
                messageViewHolder.rightNameDatetimeView.Visibility = ViewStates.Visible;
            }
            else
            {
                messageViewHolder.rightNameDatetimeView.Visibility = ViewStates.Gone;
            }

            if (messageViewHolder.messageTextView != null)
            {
                if (isMessageImgLike)
                {
                    // Both branches parse the HTML with the same kind of tag handler; only the
                    // photo-like form uses ChatPhotoLikeGetter for its images.
                    messageViewHolder.messageTextView.TextFormatted = Html.FromHtml(message.MesText, new TorteZa.Droid.Helpers.ChatPhotoLikeGetter(), new TorteZa.Droid.Helpers.ChatTagHandler() { BackPageType = typeof(ChatTelerikScreenViewModel), BackPageParam = BaseViewModel.GetScreenParameter });
                }
                else
                {
                    messageViewHolder.messageTextView.TextFormatted = Html.FromHtml(message.MesText, new TorteZa.Droid.Helpers.ChatImageGetter(), new TorteZa.Droid.Helpers.ChatTagHandler() { BackPageType = typeof(ChatTelerikScreenViewModel), BackPageParam = BaseViewModel.GetScreenParameter });
                }
                

                // Own messages are pushed to the right by setting the text view's X position
                // rather than its gravity.
                if (message.IsMyMessage)
                {
                    TextView msgTextView = messageViewHolder.messageTextView;
                    msgTextView.Measure(0, 0);

                    int scr = (int)(0.04 * AndroidDevice.CurrentDevice.Display.Width);
                    int f = 10;
                    int msgxpadd0 = scr + f;
                    int msgxpadd1 = (int) (0.3 * AndroidDevice.CurrentDevice.Display.Width);

                    // The width is measured on the raw MesText, markup included, with the view's
                    // current paint.
                    float wmsg = msgTextView.Paint.MeasureText(message.MesText);
                    int em2 =(int) msgTextView.Paint.MeasureText("W");
                    // Leaves a right margin of msgxpadd0 plus two W widths, and never goes left of
                    // 30 percent of the screen. On a 1080-pixel display, msgxpadd0 = 43 + 10 = 53
                    // and msgxpadd1 = 324. A 300-pixel text with W 20 pixels wide then gives X =
                    // 1080 - 53 - 300 - 40 = 687.
                    float N = (AndroidDevice.CurrentDevice.Display.Width - msgxpadd0 - wmsg) - 2*em2;

                    if (N < msgxpadd1) N = msgxpadd1;


                    msgTextView.SetX(N);
                    msgTextView.SetPadding(em2, 5, em2, 5);

                    // Caps the width so the bubble fits between the 30 percent mark and the right
                    // margin: 1080 - 324 - 53 = 703 pixels. A 900-pixel text therefore starts at
                    // 324 and is 703 wide.
                    int wlim = (AndroidDevice.CurrentDevice.Display.Width - msgxpadd1)- msgxpadd0;
                    if (wmsg > wlim)
                    {
                        msgTextView.LayoutParameters.Width = wlim;
                        msgTextView.SetWidth(wlim);
                    }
                }
            }
            else
            {
                Bitmap messageStickerBitmap;
                // The sticker file named by MesImage is decoded from embedded resources on every
                // bind, with no cache.
                var stream = RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.Stickers." + message.MesImage);
                messageStickerBitmap = Android.Graphics.BitmapFactory.DecodeStream(stream);

                messageViewHolder.messageStickerView.SetImageBitmap(messageStickerBitmap);

                // The sticker is 70 percent of the screen width and half that high: 756 by 378 on
                // a 1080-pixel screen.
                messageViewHolder.messageStickerView.LayoutParameters.Width = (int)(AppHelper.ScreenSizePixels.Width * 0.7);
                messageViewHolder.messageStickerView.LayoutParameters.Height = (int)(AppHelper.ScreenSizePixels.Width * 0.5 * 0.7);
            }

        }

        /// <summary>
        /// An alpha of 90 and of 20 out of 255 keeps both backgrounds translucent.
        /// </summary>
        public static Color UnreadColor = Android.Graphics.Color.Argb(90, 235, 235, 230);
        public static Color FromMeColor = Android.Graphics.Color.Argb(20, 101, 152, 51);
        
        
        private bool IsMessageCantModerate(string mesText)
        {
            return mesText.Contains("не прошла модерацию по причине");
        }

        public static Dictionary<ImageView, EventHandler> dicImage2Handler = new Dictionary<ImageView, EventHandler>();

        private static Bitmap msgfrom;
        private static Bitmap msgFromUnread;
        private static Bitmap msgto;
        private static Bitmap msgtounread;

        public override ListViewHolder OnCreateItemViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            View itemView;
            bool b = false;
            // Types 0 to 3 share one layout and 4 to 7 another; any other value gives no view.
            if (viewType == 0)
                itemView = inflater.Inflate(Resource.Layout.toolbar_message_to_list_item_view, parent, b);
            else if (viewType == 1)
                itemView = inflater.Inflate(Resource.Layout.toolbar_message_to_list_item_view, parent, b);
            else if (viewType == 2)
                itemView = inflater.Inflate(Resource.Layout.toolbar_message_to_list_item_view, parent, b);
            else if (viewType == 3)
                itemView = inflater.Inflate(Resource.Layout.toolbar_message_to_list_item_view, parent, b);
            else if (viewType == 4)
                itemView = inflater.Inflate(Resource.Layout.toolbar_message_from_list_item_view, parent, b);
            else if (viewType == 5)
                itemView = inflater.Inflate(Resource.Layout.toolbar_message_from_list_item_view, parent, b);
            else if (viewType == 6)
                itemView = inflater.Inflate(Resource.Layout.toolbar_message_from_list_item_view, parent, b);

            else if (viewType == 7)
                itemView = inflater.Inflate(Resource.Layout.toolbar_message_from_list_item_view, parent, b);
            else
                itemView = null;

            string fontFile = "8422.otf";
            var font = RenderHelper.TypefaceCache.ContainsKey(fontFile) ? RenderHelper.TypefaceCache[fontFile] : null;

            if (font == null)
            {
                font = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, fontFile);
                RenderHelper.TypefaceCache[fontFile] = font;
            }

            var leftNameDatetime = (TextView)itemView.FindViewById(Resource.Id.leftNameDatetime);
            var rightNameDatetime = (TextView)itemView.FindViewById(Resource.Id.rightNameDatetime);
            rightNameDatetime.Typeface = font;
            leftNameDatetime.Typeface = font;

            // The font size is 14 scaled by AppHelper.FontX, and the time line uses 80 percent of
            // it. With FontX 1.5, that is 21 and 16.8.
            float fontSzPixels = (float)(14d * AppHelper.FontX);
            leftNameDatetime.TextSize = fontSzPixels * 0.8f;
            rightNameDatetime.TextSize = fontSzPixels;

            // The same margins as in OnBindItemViewHolder: msgxpad is 4 percent of the width plus
            // 10, and msgxpad1 is 30 percent.
            int scr = (int)(0.04 * AndroidDevice.CurrentDevice.Display.Width);
            int f = 10;
            int msgxpad0 = scr + f;
            int msgxpad = msgxpad0;
            int msgxpad1 = (int)(0.3 * AndroidDevice.CurrentDevice.Display.Width);

            if (viewType < 4)
            {
                var messageTextView = (TextView)itemView.FindViewById(Resource.Id.messageTextView);
                // LinkMovementMethod makes links in the formatted HTML respond to taps.
                messageTextView.MovementMethod = LinkMovementMethod.Instance;
                messageTextView.Typeface = font;
                messageTextView.TextSize = fontSzPixels;

                // Own text messages get UnreadColor when unread and FromMeColor when read, with
                // the time right-aligned and the wide padding on its left. Others' messages keep
                // the wide padding on the right, and only unread ones get a background.
                if (viewType < 2)
                {
                    if (viewType == 0)
                    {
                        messageTextView.SetBackgroundColor(UnreadColor);
                    }
                    else // 1
                    {
                        messageTextView.SetBackgroundColor(FromMeColor);
                    }

                    leftNameDatetime.SetPadding(msgxpad1, 10, msgxpad, 10);

                    messageTextView.LayoutDirection = LayoutDirection.Ltr;
                    messageTextView.TextDirection = TextDirection.Ltr;
                    leftNameDatetime.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
                    messageTextView.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                }
                else
                {
                    if (viewType == 2)
                    {
                        messageTextView.SetBackgroundColor(UnreadColor);
                    }
                    messageTextView.SetPadding(msgxpad, 10, msgxpad1, 10);
                    leftNameDatetime.SetPadding(msgxpad, 10, msgxpad1, 10);

                    leftNameDatetime.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                    messageTextView.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                }
            }
            else
            {
                var messageStickerLayout = (LinearLayout)itemView.FindViewById(Resource.Id.messageStickerLayout);
                // Own sticker types 4 and 5 pad wide on the right, and others' types 6 and 7 on
                // the left. The unread types 4 and 6 get UnreadColor, 5 gets FromMeColor and 7
                // gets none.
                if (viewType < 6)
                {
                    if (viewType == 4)
                    {
                        messageStickerLayout.SetBackgroundColor(UnreadColor);
                    }
                    else // 5
                    {
                        messageStickerLayout.SetBackgroundColor(FromMeColor);
                    }
                    messageStickerLayout.SetPadding(msgxpad, 10, msgxpad1, 10);
                }
                else
                {
                    if (viewType == 6)
                    {
                        messageStickerLayout.SetBackgroundColor(UnreadColor);
                    }

                    messageStickerLayout.SetPadding(msgxpad1, 10, msgxpad, 10);
                }
            }

            return new MessageViewHolder(itemView);
        }

        /// <summary>
        /// Maps each message id string to a number on first request and returns the same value
        /// afterwards, so a message keeps its item id as positions shift. For example, ids a then b
        /// get 1 and 2, and a new adapter would then give a 3. Positions past the end return -100.
        /// </summary>
        public override long GetItemId(int position)
        {
            if (position < Items.Count)
            {
                string id = ((MessageWrapper)Items[position]).msg.id;
                if (!msgIdDictionary.ContainsKey(id))
                {
                    msgIdDictionary.Add(id, lastMsgId++);
                }
                return msgIdDictionary[id];
            }
            else
                return -100;
        }

        /// <summary>
        /// Kept per adapter, while the counter it draws from is static.
        /// </summary>
        private Dictionary<string, long> msgIdDictionary = new Dictionary<string, long>();

        public class MessageViewHolder : ListViewHolder
        {
            public TextView messageTextView;
            public ImageView messageStickerView;

            public TextView leftNameDatetimeView;
            public TextView rightNameDatetimeView;



            /// <summary>
            /// FindViewById returns null for views the inflated layout lacks, so those fields stay
            /// null. OnBindItemViewHolder picks the text or sticker path by checking
            /// messageTextView.
            /// </summary>
            public MessageViewHolder(View itemView) : base(itemView)
            {
                this.rightNameDatetimeView = (TextView)itemView.FindViewById(Resource.Id.rightNameDatetime);
                this.leftNameDatetimeView = (TextView)itemView.FindViewById(Resource.Id.leftNameDatetime);
                this.messageTextView = (TextView)itemView.FindViewById(Resource.Id.messageTextView);
                this.messageStickerView = (ImageView)itemView.FindViewById(Resource.Id.messageStickerView);
            }
        }

        void longclicked(object sender, View.LongClickEventArgs longClickEventArgs)
        {
        }

    }
}
