/*
 * Feeds a Telerik RadListView with users shown as image tiles. The constructor wraps each UserV1
 * from the ActiveSearchListView in a UserWrapper Java object and hands that list to the base
 * adapter. OnCreateItemViewHolder inflates one tile layout and scales its online badge and image
 * to the device screen, using reference display and square sizes copied from the view at
 * construction. OnBindItemViewHolder then loads each user's image and shows the online badge only
 * for users who are online.
 */
using System;
using Com.Telerik.Widget.List;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Com.Telerik.Android.Common;
using Android.Views;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;
using static Android.Views.View;
using Android.App;
using Android.Graphics;
using Android.Content;
using System.Linq;
using TorteZa.Views._ListViews;
using XLabs.Platform.Device;

namespace TorteZa.Droid.CustomRenderer
{
    public class ActiveSearchDataSourceAdapter : ListViewDataSourceAdapter
    {
        private readonly Activity context;
        public IList<UserWrapper> tableItems = new List<UserWrapper>();
        public RadListView lv;
        private ActiveSearchListView element;

        private readonly int DisplayHeight;
        private readonly int DisplayWidth;
        private readonly int SquareHeightMiddle;
        private readonly int SquareWidthMiddle;

        /// <summary>
        /// Copies the reference sizes once. Later scaling divides by DisplayWidth and
        /// DisplayHeight, so a zero in either makes view creation throw DivideByZeroException.
        /// </summary>
        public ActiveSearchDataSourceAdapter(Activity context, ActiveSearchListView view, RadListView lv)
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
        /// Builds a new list of wrappers rather than reusing the input, so the base adapter holds
        /// its own list. An empty input gives an empty list.
        /// </summary>
        public static System.Collections.IList wrap(IList<Models.UserV1> c)
        {
            List<UserWrapper> r = new List<UserWrapper>();
            foreach (Models.UserV1 msg in c)
            {
                r.Add(new UserWrapper(msg));
            }
            return r;
        }

        /// <summary>
        /// Every user shares one layout, so this always returns 0. The cast still throws
        /// InvalidCastException for an item that is not a UserWrapper.
        /// </summary>
        public override int GetItemViewType(Java.Lang.Object p0)
        {
            var item1 = ((UserWrapper)p0).user;
            return 0;
        }

        public class ActiveSearchViewHolder : ListViewHolder
        {
            public ImageView stickerView;
            public ImageView imageOnlineView;

            public ActiveSearchViewHolder(View itemView) : base(itemView)
            {
                this.stickerView = (ImageView)itemView.FindViewById(Resource.Id.stickerView);
                this.imageOnlineView = (ImageView)itemView.FindViewById(Resource.Id.imageOnlineView);
            }
        }

        public override void OnBindItemViewHolder(ListViewHolder holder, Java.Lang.Object entity)
        {
            var viewHolder = (ActiveSearchViewHolder)holder;
            var item = ((UserWrapper)entity).user;


            RenderHelper.assignImage(viewHolder.stickerView, context, item.Uri);
            // Invisible rather than Gone keeps the badge's space in the layout whether or not the
            // user is online.
            if (!item.IsOnline)
            {
                viewHolder.imageOnlineView.Visibility = ViewStates.Invisible;
            }
            else
            {
                viewHolder.imageOnlineView.Visibility = ViewStates.Visible;
            }
        }

        public static Dictionary<ImageView, EventHandler> dicImage2Handler = new Dictionary<ImageView, EventHandler>();

        public override ListViewHolder OnCreateItemViewHolder(Android.Views.ViewGroup parent, int viewType)
        {

            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.active_search_list_item_view, parent, false);

            // Loads the asset typeface only once and keeps it in the shared RenderHelper cache, so
            // later views reuse the same Typeface.
            string fontFile = "8422.otf";
            var font = RenderHelper.TypefaceCache.ContainsKey(fontFile) ? RenderHelper.TypefaceCache[fontFile] : null;

            if (font == null)
            {
                font = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, fontFile);
                RenderHelper.TypefaceCache[fontFile] = font;
            }

            // Scales reference sizes to this screen, multiplying before dividing to keep integer
            // precision. For example, SquareWidthMiddle 100, DisplayWidth 360 and a 1080-pixel
            // display give (100 + 4) * 1080 / 360 = 312. The height uses SquareHeightMiddle minus
            // 1 in the same way.
            int NewWidth = (SquareWidthMiddle + 4) * AndroidDevice.CurrentDevice.Display.Width / DisplayWidth;
            int NewHeight = (SquareHeightMiddle - 5 + 4) * AndroidDevice.CurrentDevice.Display.Height / DisplayHeight;

            itemView.FindViewById<View>(Resource.Id.image_online).LayoutParameters.Width = NewWidth;
            itemView.FindViewById<View>(Resource.Id.image_online).LayoutParameters.Height = NewHeight;

            // The badge bitmap is decoded from the embedded resource again for every new view
            // holder.
            System.IO.Stream stream = RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.Onlain.png");
            Android.Graphics.Bitmap ImageOnlineBitmap = Android.Graphics.BitmapFactory.DecodeStream(stream);
            ((ImageView)itemView.FindViewById(Resource.Id.imageOnlineView)).SetImageBitmap(ImageOnlineBitmap);



            // The image view gets the unpadded scale, so with the numbers above it is 100 * 1080 /
            // 360 = 300 wide, 12 less than the badge frame.
            int NewWidth2 = this.SquareWidthMiddle * AndroidDevice.CurrentDevice.Display.Width / this.DisplayWidth;
            int NewHeight2 = this.SquareHeightMiddle * AndroidDevice.CurrentDevice.Display.Height / this.DisplayHeight;
            ImageView imageview = ((ImageView)itemView.FindViewById(Resource.Id.stickerView));
            imageview.LayoutParameters.Width = NewWidth2;
            imageview.LayoutParameters.Height = NewHeight2;

            return new ActiveSearchViewHolder(itemView);
        }
        void longclicked(object sender, View.LongClickEventArgs longClickEventArgs)
        {
        }

    }
}
