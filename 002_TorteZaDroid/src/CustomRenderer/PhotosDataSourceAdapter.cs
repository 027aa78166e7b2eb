using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Com.Telerik.Widget.List;
using TorteZa.Models.ElraTor;
using TorteZa.Views._ListViews;

namespace TorteZa.Droid.CustomRenderer
{
    /// <summary>
    /// Adapter for the photo carousel: one photo per slide, fitted whole when the list IsFit and
    /// cropped to fill otherwise.
    /// </summary>
    public class PhotosDataSourceAdapter : ListViewDataSourceAdapter
    {
        private readonly Activity context;
        public RadListView lv;
        private readonly PhotosListView element;

        public PhotosDataSourceAdapter(Activity context, PhotosListView view, RadListView lv)
            : base(wrap(view.Items.ToList()))
        {
            this.context = context;
            this.element = view;
            this.lv = lv;
        }

        public static IList wrap(IList<Photo> c)
        {
            List<PhotoWrapper> r = new List<PhotoWrapper>();
            foreach (Photo photo in c)
            {
                r.Add(new PhotoWrapper(photo));
            }
            return r;
        }

        public override ListViewHolder OnCreateItemViewHolder(ViewGroup parent, int viewType)
        {
            var imageView = new ImageView(parent.Context);
            imageView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            imageView.SetScaleType(element.IsFit ? ImageView.ScaleType.FitCenter : ImageView.ScaleType.CenterCrop);
            return new ListViewHolder(imageView);
        }

        public override void OnBindItemViewHolder(ListViewHolder holder, Java.Lang.Object entity)
        {
            var photo = ((PhotoWrapper)entity).photo;
            var imageView = (ImageView)holder.ItemView;
            // The placeholder of a user without photos has no Url; its Path names an embedded
            // image.
            if (photo.Url != null)
                RenderHelper.assignImage(imageView, context, photo.Url);
            else
                imageView.SetImageBitmap(BitmapFactory.DecodeStream(RenderHelper.GetEmbeddedResourceStream(photo.Path)));
        }
    }

    /// <summary>
    /// Java.Lang.Object wrapper, so a managed Photo can be held as an item of the native adapter.
    /// </summary>
    public class PhotoWrapper : Java.Lang.Object
    {
        public Photo photo;

        public PhotoWrapper(Photo photo)
        {
            this.photo = photo;
        }
    }
}
