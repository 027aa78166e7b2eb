/*
 * Shows gifts as a grid of picture tiles in a Telerik RadListView. The adapter takes a snapshot of
 * the element's gift numbers, boxed as Java integers, when it is built. For each tile it inflates
 * the gift_grid_item layout and sizes it by scaling the design cell to the current screen. It then
 * loads the matching embedded picture asynchronously. Cell size and design screen size are copied
 * from the Forms element once, in the constructor, so later changes to them on the element do not
 * resize tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Com.Telerik.Widget.List;
using TorteZa.Helpers;
using XLabs.Platform.Device;
using Console = System.Diagnostics.Debug;
using TorteZa.Views._ListViews;
using Android.Support.V7.Widget;
using TorteZa.ViewModels;
using TorteZa.Models;
using System.Linq;
using Android.Graphics;

using Android.Views;
using Android.Widget;
using System.Runtime.CompilerServices;
using TorteZa.Droid.Helpers;
using Android.Text;
using Android.Text.Method;
using Android.App;
using Android.Content;
using Android.Content.Res;

namespace TorteZa.Droid.CustomRenderer
{
    // адаптер вывода подарков
    public class GiftGridDataSourceAdapter : ListViewDataSourceAdapter
    {
        Activity context;

        //ширина и высота ячейки, на которую расчитана ячейка, выставленная в Xaml
        readonly int SquareHeightMiddle, SquareWidthMiddle;

        //размер экрана на котором делали ячейки
        readonly int DisplayWidth, DisplayHeight;

        //Ссылка на компонент раздела
        public RadListView lv;

        private GiftGridListView element;

        // ошибка или нет загрузки фоток
        public static Dictionary<ImageView, EventHandler> dicImage2Handler = new Dictionary<ImageView, EventHandler>();

        public IList<UserWrapper> tableItems = new List<UserWrapper>();

        //Конструктор, инициализирующий адаптер
        public GiftGridDataSourceAdapter(Activity context, GiftGridListView view, RadListView lv)
            : base(wrap(view.Items.ToList()))
        {
            // By this point the base call has already copied view.Items into the adapter, and this
            // class does not read the element's Items again.
            this.context = context;

            // These four values are read once here and feed the scale factor in
            // OnCreateItemViewHolder: tile size = design cell size × current display size ÷ design
            // display size.
            this.SquareWidthMiddle = view.SquareWidthMiddle;
            this.SquareHeightMiddle = view.SquareHeightMiddle;
            this.DisplayWidth = view.DisplayWidth;
            this.DisplayHeight = view.DisplayHeight;
            this.element = view;
            this.lv = lv;
        }

        //Заворачиваем элементы списка в Java-объекты
        public static System.Collections.IList wrap(IList<int> c)
        {
            // Boxes each int in a Java.Lang.Integer so the Java-side adapter can hold it. Order
            // and duplicates are kept, and an empty input gives an empty list.
            List<Java.Lang.Integer> wrapped = new List<Java.Lang.Integer>();

            foreach (var o in c)
            {
                wrapped.Add(new Java.Lang.Integer(o));
            }

            return wrapped;
        }

        /// <summary>
        /// The gift number selects the embedded picture. For example, 5 loads
        /// "TorteZa.Images.Gifts.g5.png". The bitmap is set only after the asynchronous decode
        /// finishes, and only while the holder still shows that gift.
        /// </summary>
        public override async void OnBindItemViewHolder(ListViewHolder holder, Java.Lang.Object entity)
        {
            GiftGridViewHolder viewHolder = (GiftGridViewHolder)holder;
            // The tag records which gift this holder was last bound to. A rebind during the decode
            // replaces it, and then the check after the await skips the older bitmap.
            viewHolder.imageView.Tag = entity;

            // The method returns to the list at this await because it is async void. Binding
            // therefore finishes before the picture arrives, and the ImageView keeps its previous
            // bitmap until then.
            Bitmap image = await global::Android.Graphics.BitmapFactory.DecodeStreamAsync(RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.Gifts.g" + ((Java.Lang.Number)entity).IntValue() + ".png"));
            if (viewHolder.imageView.Tag == entity)
                viewHolder.imageView.SetImageBitmap(image);
         }

        public override int GetItemViewType(Java.Lang.Object p0)
        {
            // Every tile uses the same layout, so a single view type is returned for all gifts.
            return 0;
        }

        //Указываем характеристики плиток
        public override ListViewHolder OnCreateItemViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.gift_grid_item, parent, false);
            
            // Multiplying before dividing means integer division truncates only once. Example: a
            // 100-wide cell designed for a 720-wide screen, on a 1080-wide display, gives 100 *
            // 1080 / 720 = 150.
            var w = this.SquareWidthMiddle * AndroidDevice.CurrentDevice.Display.Width / DisplayWidth;
            var h = this.SquareHeightMiddle * AndroidDevice.CurrentDevice.Display.Height / DisplayHeight;


            // The container and the image get the same width and height, so the image is as large
            // as the whole tile.
            itemView.FindViewById<View>(Resource.Id.rel).LayoutParameters.Width = w;
            itemView.FindViewById<View>(Resource.Id.rel).LayoutParameters.Height = h;

            ImageView imageView = (ImageView)itemView.FindViewById(Resource.Id.imageView);

            imageView.LayoutParameters.Width = w;
            imageView.LayoutParameters.Height = h;

            return new GiftGridViewHolder(itemView);
        }

        void longclicked(object sender, View.LongClickEventArgs longClickEventArgs)
        {
        }

        public class GiftGridViewHolder : ListViewHolder
        {
            public ImageView imageView;

            public GiftGridViewHolder(View itemView) : base(itemView)
            {
                // The holder looks up the image view once, so binding does not search the view
                // tree again.
                imageView = (ImageView)itemView.FindViewById(Resource.Id.imageView);
            }
        }
    }
}
