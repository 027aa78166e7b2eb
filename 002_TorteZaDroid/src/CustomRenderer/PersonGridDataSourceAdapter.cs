/*
 * Adapter behind the people grid. It wraps each user in a UserWrapper and picks one of two tile
 * layouts by whether the user has a positive Range. It sizes tiles from the design cell and the
 * current screen, and binds the photo, online badge and distance. Binding also drives paging: when
 * the tile four places from the end is bound, it calls StartLoad on the LoadOnDemandBehavior that
 * the renderer assigns to loadBehaviour. Item ids are the user Id and are declared stable, so the
 * list can follow tiles across the NotifyDataSetChanged calls the renderer makes.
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
using System.IO;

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
    public class PersonGridDataSourceAdapter : ListViewDataSourceAdapter
    {
        Activity context;

        //ширина и высота ячейки, на которую расчитана ячейка, выставленная в Xaml
        readonly int SquareHeightMiddle, SquareWidthMiddle;

        //Ссылка на компонент раздела
        public RadListViewScroll lv;

        //размер экрана на котором делали ячейки
        readonly int DisplayWidth, DisplayHeight;

        // Шрифт, который используется в выводе мигающего заголовка
        private Typeface font;

        // ошибка или нет загрузки фоток
        public static Dictionary<ImageView, EventHandler> dicImage2Handler = new Dictionary<ImageView, EventHandler>();

        /// <summary>
        /// All four are computed once in the constructor: w and h size the tile container, w2 and
        /// h2 the photo. With rate fixed at 1, both pairs come out equal.
        /// </summary>
        private int w, h, w2, h2;
        private Bitmap bitmapPhoto;
        /// <summary>
        /// Decoded once here and shared by the online badge of every tile this adapter creates.
        /// </summary>
        private Bitmap bitmapOnline;

        /// <summary>
        /// The renderer sets this only when the adapter starts with items. While it is null, the
        /// end-of-list trigger in OnBindItemViewHolder records its counters but starts no load.
        /// </summary>
        public LoadOnDemandBehavior loadBehaviour;

        /// <summary>
        /// Показывать дистанциию до объекта
        /// </summary>
        bool ShowRange;

        //Конструктор, инициализирующий адаптер
        public PersonGridDataSourceAdapter(Activity context, PersonGridListView view, RadListViewScroll lv)
            : base(wrap(view.Items.ToList()))
        {
            this.context = context;

            ShowRange = view.ShowRange;

            this.SquareWidthMiddle = view.SquareWidthMiddle;
            this.SquareHeightMiddle = view.SquareHeightMiddle;
            this.DisplayWidth = view.DisplayWidth;
            this.DisplayHeight = view.DisplayHeight;
            this.lv = lv;

            var fontName = "8422.otf";
            // The typeface is looked up in the shared cache by file name and created from the app
            // assets only on a miss. Adapters built later reuse the cached instance.
            font = RenderHelper.TypefaceCache.ContainsKey(fontName) ? RenderHelper.TypefaceCache[fontName] : null;

            if (font == null)
            {
                font = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, fontName);
                RenderHelper.TypefaceCache[fontName] = font;
            }

            var rate = 1d;

            // Example: a 100 x 120 design cell for a 720 x 1280 screen, on a 1080 x 1920 display,
            // gives w = 100 * 1080 / 720 = 150 and h = 120 * 1920 / 1280 = 180. The int cast
            // applies to the scaled cell before the multiply.
            w = (int)(this.SquareWidthMiddle * rate) * AndroidDevice.CurrentDevice.Display.Width / DisplayWidth;
            h = (int)(this.SquareHeightMiddle * rate) * AndroidDevice.CurrentDevice.Display.Height / DisplayHeight;

            w2 = (int)(this.SquareWidthMiddle* rate) * AndroidDevice.CurrentDevice.Display.Width / DisplayWidth;
            h2 = (int)(this.SquareHeightMiddle* rate) * AndroidDevice.CurrentDevice.Display.Height / DisplayHeight;

            Stream imgStreamPhoto = RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.FotoVMenu.png");
            bitmapPhoto = BitmapFactory.DecodeStream(imgStreamPhoto);

            Stream imgStreamOnline = RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.Onlain.png");
            bitmapOnline = BitmapFactory.DecodeStream(imgStreamOnline);

            // GetItemId returns the user Id, so the list can match tiles to people across data set
            // changes.
            HasStableIds = true;
        }

        //Заворачиваем пользователей в обертки для адаптера
        public static System.Collections.IList wrap(IList<UserV1> c)
        {
            // Makes one wrapper per user, in input order. The renderer later matches wrappers by
            // user Id and may swap the user inside an existing wrapper.
            List<UserWrapper> wrapped = new List<UserWrapper>();

            foreach (var o in c)
            {
                wrapped.Add(new UserWrapper(o));
            }

            return wrapped;
        }

        public override int GetItemViewType(Java.Lang.Object p0)
        {
            // Users with a positive Range get view type 2, which OnCreateItemViewHolder maps to
            // the range layout. Everyone else shares type 0.
            if (((UserWrapper)p0).user.Range > 0)
            {
                return 2;
            }
            else
            {
                return 0;
            }
        }

        public override void OnBindItemViewHolder(ListViewHolder holder, Java.Lang.Object entity)
        {
            // Any exception while binding is caught and dropped, so a failing tile keeps whatever
            // was set on it before the failure.
            try
            {
                PersonGridViewHolder viewHolder = (PersonGridViewHolder)holder;

                //Если показан элемент близко к концу списка - подгружаем еще
                int posOnScreen = lv.GetAdapter().ItemCount;
                // posOnScreen is the total item count. Example: with 40 items, binding position 36
                // starts a load and stores 40 in lastLoadCount, so rebinding position 36 while
                // there are still 40 items starts nothing. Once the list grows to 60, the trigger
                // moves to position 56.
                if (viewHolder.LayoutPosition == posOnScreen - 4 && posOnScreen > lastLoadCount)
                {
                    if (DateTime.Now.Subtract(lastLoadTime).TotalSeconds > 3 || lastLoadCount != posOnScreen)
                    {
                        lastLoadTime = DateTime.Now;
                        lastLoadCount = posOnScreen;

                        if (loadBehaviour != null)
                            loadBehaviour.StartLoad();
                    }
                }

                UserWrapper wrapper = (UserWrapper)entity;

                if (wrapper.IsNewItem)
                {
                    // A wrapper bound for the first time clears the picture left in a reused
                    // holder before its own photo is assigned. The flag is then reset, so later
                    // rebinds of the same wrapper skip the clearing.
                    viewHolder.imageView.SetImageDrawable(null);
                    wrapper.IsNewItem = false;
                }

                UserV1 item = wrapper.user;

                int distance = (int)item.Range;

                // Distance is shown only for Range > 0, the same test GetItemViewType uses, so
                // txtRange is only written in holders made from the range layout. Example: 2500
                // gives 2.5 км with the current culture's decimal separator, and 1000 gives 1000
                // м.
                if (item.Range > 0)
                    if (ShowRange)
                    {
                        // Показываем дистанцию в метрах или кел метрах
                        viewHolder.txtRange.Text = distance > 1000 ? ((double)distance / 1000).ToString("F1") + " км" : distance + " м";
                        viewHolder.txtRange.SetBackgroundColor(Android.Graphics.Color.ParseColor("#669933"));
                    }

                RenderHelper.assignImage(viewHolder.imageView, context, item.Uri);

                if (!item.IsOnline)
                {
                    // Invisible keeps the badge's space in the layout, so the tile does not reflow
                    // when the online state changes.
                    viewHolder.imageOnlineView.Visibility = ViewStates.Invisible;
                }
                else
                {
                    viewHolder.imageOnlineView.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception) { }
        }

        public override long GetItemId(Java.Lang.Object o)

        {
            // Returns the same id as GetItemId(int) for the same wrapper, which the stable-id
            // setting relies on.
            return ((UserWrapper)o).user.Id;
        }

        //Устанавливаем айди актуальной записи
        public override long GetItemId(int position)
        {
            // A position at or past the item count gives -1 instead of reading outside the list.
            if (position < this.Items.Count)
            {
                return ((UserWrapper)this.Items[position]).user.Id;
            }
            else
                return -1;
        }

        // Запоминаем сколько подгружали элементов в список в прошлый раз, чтобы не пытаться подгружать
        // каждый кадр
        int lastLoadCount;
        /// <summary>
        /// lastLoadCount starts at 0 and lastLoadTime at MinValue, so the first end-of-list trigger
        /// in a non-empty list passes both tests.
        /// </summary>
        DateTime lastLoadTime = DateTime.MinValue;

        //Указываем характеристики плиток
        public override ListViewHolder OnCreateItemViewHolder(ViewGroup parent, int viewType)
        {
            try
            {
                LayoutInflater inflater = LayoutInflater.From(parent.Context);

                View itemView;
                // viewType 2 comes from GetItemViewType for users with a positive Range.
                if (viewType == 2)
                {
                    itemView = inflater.Inflate(Resource.Layout.range_person_grid_item, parent, false);
                }
                else
                {
                    itemView = inflater.Inflate(Resource.Layout.person_grid_item, parent, false);
                }

                View container = itemView.FindViewById<RelativeLayout>(Resource.Id.rel);

                container.LayoutParameters.Width = w;
                // Because h equals h2, the container ends up 2 pixels shorter than the photo, for
                // example 178 against 180.
                container.LayoutParameters.Height = System.Math.Max(h, h2)-2;

                ImageView imageView = (ImageView)itemView.FindViewById(Resource.Id.imageView);

                imageView.LayoutParameters.Width = w2;
                imageView.LayoutParameters.Height = h2;

                // New tiles start without a photo; binding assigns it later.
                imageView.SetImageBitmap(null);

                ImageView imageOnlineView = (ImageView)itemView.FindViewById(Resource.Id.onlineImageView);
                // Every tile gets the shared online bitmap here, and binding only toggles its
                // visibility.
                imageOnlineView.SetImageBitmap(bitmapOnline);

                // Moves the badge to the top of its parent's drawing order, so it draws over the
                // photo.
                imageOnlineView.BringToFront();

                return new PersonGridViewHolder(itemView);
            }
            catch (Exception)
            {
                // Any failure while inflating or sizing the tile returns null instead of a holder.
                return null;
            }
        }

        public class PersonGridViewHolder : ListViewHolder
        {
            public ImageView imageView;
            public ImageView imageOnlineView;
            public TextView txtRange;

            /// <summary>
            /// The holder looks up its three views once per tile, so binding does not search the
            /// view tree again.
            /// </summary>
            public PersonGridViewHolder(View itemView) : base(itemView)
            {
                imageView = (ImageView)itemView.FindViewById(Resource.Id.imageView);

                imageOnlineView = (ImageView)itemView.FindViewById(Resource.Id.onlineImageView);

                txtRange = (TextView)itemView.FindViewById(Resource.Id.txtrange);
            }
        }
    }

}
