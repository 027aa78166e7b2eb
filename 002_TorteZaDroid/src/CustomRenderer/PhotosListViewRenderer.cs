using System;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Com.Telerik.Widget.List;
using TorteZa.Droid.Helpers;
using TorteZa.Views._ListViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PhotosListView), typeof(TorteZa.Droid.CustomRenderer.PhotosListViewRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    /// <summary>
    /// Renders PhotosListView, the photo carousel, as a RadListView of slides. A fling across the
    /// slides, or the arrows (FireScrollNext, FireScrollPrevious), moves to the next or previous
    /// photo; a tap on a photo raises ItemSelected and ItemSelected2, and a photo swiped toward the
    /// start asks to leave (PhotosSwipeExecuteListener).
    /// </summary>
    public class PhotosListViewRenderer : ViewRenderer<PhotosListView, RadListView>
    {
        public void setAdapter(ElementChangedEventArgs<PhotosListView> e)
        {
            var adapter = new PhotosDataSourceAdapter(Forms.Context as Activity, e.NewElement, Control);
            Control.SetAdapter(adapter);

            SwipeExecuteBehavior behavior = new SwipeExecuteBehavior();
            Control.AddBehavior(behavior);
            behavior.AddListener(new PhotosSwipeExecuteListener(adapter, Control, e.NewElement));

            ShowPhoto(IndexOfText(e.NewElement.CurrentPhotoIndexText));
        }

        protected override void OnElementChanged(ElementChangedEventArgs<PhotosListView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                var list = new RadListView(Forms.Context);
                list.SetLayoutManager(new MySlideLayoutManager(Forms.Context));
                list.AddOnScrollListener(new SlideSettledListener(this));
                SetNativeControl(list);
            }

            if (e.OldElement != null)
            {
                Control.ItemClick -= clicked;
                e.OldElement.ScrollNext -= scrollNext;
                e.OldElement.ScrollPrevious -= scrollPrevious;
            }

            if (e.NewElement != null)
            {
                setAdapter(e);
                Control.ItemClick += clicked;
                e.NewElement.ScrollNext += scrollNext;
                e.NewElement.ScrollPrevious += scrollPrevious;
            }
        }

        /// <summary>
        /// New photos replace the slides and show the photo that CurrentPhotoIndexText names (the
        /// first when it names none); a new CurrentPhotoIndexText moves to the photo it names.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == PhotosListView.ItemsProperty.PropertyName)
            {
                var adapter = (PhotosDataSourceAdapter)Control.GetAdapter();
                adapter.Items.Clear();
                foreach (var item in PhotosDataSourceAdapter.wrap(Element.Items.ToList()))
                {
                    adapter.Items.Add(item);
                }
                adapter.NotifyDataSetChanged();
                ShowPhoto(IndexOfText(Element.CurrentPhotoIndexText));
            }
            else if (e.PropertyName == PhotosListView.CurrentPhotoIndexTextProperty.PropertyName)
            {
                int index = IndexOfText(Element.CurrentPhotoIndexText);
                if (index != Element.CurrentIndex)
                {
                    ShowPhoto(index);
                }
            }
        }

        /// <summary>
        /// The position in a text such as "2/5" (1-based, as shown to the user); 0 when the text
        /// names no photo of the list.
        /// </summary>
        int IndexOfText(string text)
        {
            int number;
            if (text != null && int.TryParse(text.Split('/')[0], out number) && number >= 1 && number <= Element.Items.Count())
            {
                return number - 1;
            }
            return 0;
        }

        /// <summary>
        /// Scrolls to the photo and reports it: CommentCount, CurrentPhotoIndexText ("2/5") and
        /// CurrentPhotoId, whose setter raises IndexChanged, then IndexChanged2.
        /// </summary>
        void ShowPhoto(int index)
        {
            Element.CurrentIndex = index;
            if (!Element.Items.Any())
            {
                return;
            }

            Control.ScrollToPosition(index);
            var photo = Element.Items.ElementAt(index);
            Element.CommentCount = photo.CommentCount;
            Element.CurrentPhotoIndexText = (index + 1) + "/" + Element.Items.Count();
            Element.CurrentPhotoId = photo.Id;
            Element.NotifyIndexChanged2();
        }

        void scrollNext(object sender, EventArgs e)
        {
            ShowPhoto(Element.CurrentIndex + 1);
        }

        void scrollPrevious(object sender, EventArgs e)
        {
            ShowPhoto(Element.CurrentIndex - 1);
        }

        /// <summary>
        /// Shows the photo of the slide that a swipe settles on.
        /// </summary>
        class SlideSettledListener : RecyclerView.OnScrollListener
        {
            readonly PhotosListViewRenderer renderer;

            public SlideSettledListener(PhotosListViewRenderer renderer)
            {
                this.renderer = renderer;
            }

            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                var index = ((SlideLayoutManager)recyclerView.GetLayoutManager()).CurrentPosition;
                if (newState == RecyclerView.ScrollStateIdle && renderer.Element != null && index != renderer.Element.CurrentIndex)
                {
                    renderer.ShowPhoto(index);
                }
            }
        }

        void clicked(object sender, RadListView.ItemClickEventArgs e)
        {
            Element.NotifyItemSelected(((PhotoWrapper)((PhotosDataSourceAdapter)Control.GetAdapter()).GetItem(e.P0)).photo);
            Element.NotifyItemSelected2(Element, EventArgs.Empty);
        }
    }
}
