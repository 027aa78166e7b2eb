/*
 * A Xamarin.Forms view that holds a photo list's state and forwards user actions as events; no
 * drawing code is defined on it. Bindable properties carry the items, current photo id, index text
 * and comment count, while plain public fields hold the current index and display sizes. Callers
 * raise its events through the Fire and Notify methods; ScrollNext and ScrollPrevious fire only
 * when the next or previous item exists. A MessagingCenter subscription keeps item comment counts
 * in step with updates published elsewhere, and a loading flag is read and written under a lock.
 */
namespace TorteZa.Views._ListViews
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using TorteZa.Models.ElraTor;

    using Xamarin.Forms;

    public class PhotosListView
        : View
    {

        /// <summary>
        /// Static, so every instance shares this one lock around its own IsLoading flag.
        /// </summary>
        private static readonly object locker = new object();

        public static readonly BindableProperty CommentCountProperty =
            BindableProperty.Create(
                "CommentCount",
                typeof(string),
                typeof(PhotosListView),
                "",
                BindingMode.OneWay);

        public static readonly BindableProperty CurrentPhotoIdProperty =
            BindableProperty.Create(
                "CurrentPhotoId",
                typeof(string),
                typeof(PhotosListView),
                "",
                BindingMode.OneWay);

        public static readonly BindableProperty CurrentPhotoIndexTextProperty =
            BindableProperty.Create(
                "CurrentPhotoIndexText",
                typeof(string),
                typeof(PhotosListView),
                "",
                BindingMode.OneWay);

        /// <summary>
        /// The default is one List object, so every instance that never sets Items reads that same
        /// empty list.
        /// </summary>
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(
                "Items",
                typeof(IEnumerable<Photo>),
                typeof(PhotosListView),
                new List<Photo>(),
                BindingMode.OneWay);

        /// <summary>
        /// Plain field, not bindable, so changing it raises no event; IsHaveNext and IsHavePrevious
        /// read it, and setting CurrentPhotoId does not update it.
        /// </summary>
        public int CurrentIndex;

        public int DisplayHeight;

        public int DisplayWidth;

        public bool IsFit;

        public int SquareHeightMiddle;

        public int SquareWidthMiddle;

        private bool IsLoading;

        public event EventHandler<EventArgs> Clicked;

        public event EventHandler<EventArgs> ExitRequested;

        public event EventHandler<EventArgs> IndexChanged;

        public event EventHandler<EventArgs> IndexChanged2;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public event EventHandler<EventArgs> ItemSelected2;

        public event EventHandler<EventArgs> LongClicked;

        public event EventHandler<EventArgs> ScrollNext;

        public event EventHandler<EventArgs> ScrollPrevious;

        public PhotosListView()
        {
            // Each "CommentsUpdated" message from a Photo scans all of Items and copies the
            // sender's CommentCount onto every item whose Id equals the sender's, e.g. sender Id
            // "a" with count 7 sets 7 on each item with Id "a".
            MessagingCenter.Subscribe<Photo>(
                this,
                "CommentsUpdated",
                (Photo sender) =>
                    {
                        foreach (var item in Items)
                        {
                            if (item.Id.Equals(sender.Id))
                            {
                                item.CommentCount = sender.CommentCount;
                            }
                        }
                    });
        }

        public string CommentCount
        {
            get
            {
                return (string)this.GetValue(CommentCountProperty);
            }

            set
            {
                this.SetValue(CommentCountProperty, value);
            }
        }

        public string CurrentPhotoId
        {
            get
            {
                return (string)this.GetValue(CurrentPhotoIdProperty);
            }

            // Bindings call SetValue directly rather than this setter, so only code that assigns
            // the property raises IndexChanged here. The event fires after every such assignment,
            // even when the value is unchanged.
            set
            {
                this.SetValue(CurrentPhotoIdProperty, value);

                this.NotifyIndexChanged();
            }
        }

        public string CurrentPhotoIndexText
        {
            get
            {
                return (string)this.GetValue(CurrentPhotoIndexTextProperty);
            }

            set
            {
                this.SetValue(CurrentPhotoIndexTextProperty, value);
            }
        }

        /// <summary>
        /// Count() enumerates the whole sequence on each read; with 5 items, CurrentIndex 3 gives 5
        /// &gt; 4, true, and CurrentIndex 4 gives 5 &gt; 5, false.
        /// </summary>
        public bool IsHaveNext => this.Items.Count() > this.CurrentIndex + 1;

        public bool IsHavePrevious => this.CurrentIndex > 0;

        public IEnumerable<Photo> Items
        {
            get
            {
                return (IEnumerable<Photo>)this.GetValue(ItemsProperty);
            }

            set
            {
                this.SetValue(ItemsProperty, value);
            }
        }

        /// <summary>
        /// Only the first item's Id is checked, so a list whose first photo has a null or empty Id
        /// counts as empty even if more items follow.
        /// </summary>
        public bool IsNotEmpty => this.Items.Count() > 0 && !string.IsNullOrEmpty(this.Items.First().Id);

        /// <summary>
        /// Raises ScrollNext with a null sender, unlike the Notify methods, which pass this view.
        /// </summary>
        public void FireScrollNext()
        {
            if (this.IsHaveNext)
            {
                if (this.ScrollNext != null)
                {
                    this.ScrollNext(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Does nothing when CurrentIndex is 0 or below, so no ScrollPrevious reaches handlers at
        /// the first item.
        /// </summary>
        public void FireScrollPrevious()
        {
            if (this.IsHavePrevious)
            {
                if (this.ScrollPrevious != null)
                {
                    this.ScrollPrevious(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Reads the flag under the shared static lock, so a read waits while any instance is
        /// inside setIsLoading.
        /// </summary>
        public bool getIsLoading()
        {
            lock (locker)
            {
                return this.IsLoading;
            }
        }

        public void NotifyExitRequested()
        {
            if (this.ExitRequested != null)
            {
                this.ExitRequested(this, new EventArgs());
            }
        }

        public void NotifyIndexChanged()
        {
            if (this.IndexChanged != null)
            {
                this.IndexChanged(this, new EventArgs());
            }
        }

        public void NotifyIndexChanged2()
        {
            if (this.IndexChanged2 != null)
            {
                this.IndexChanged2(this, new EventArgs());
            }
        }

        /// <summary>
        /// Wraps the given item in SelectedItemChangedEventArgs with this view as sender; the item
        /// is passed on as given.
        /// </summary>
        public void NotifyItemSelected(object item)
        {
            if (this.ItemSelected != null)
            {
                this.ItemSelected(this, new SelectedItemChangedEventArgs(item));
            }
        }

        public void setIsLoading(bool state)
        {
            lock (locker)
            {
                this.IsLoading = state;
            }
        }

        /// <summary>
        /// Passes the caller's sender and args through unchanged, and does nothing when no handler
        /// is attached.
        /// </summary>
        public void FireClicked(object sender, EventArgs e)
        {
            if (this.Clicked != null)
            {
                this.Clicked(sender, e);
            }
        }

        public void FireLongClicked(object sender, EventArgs e)
        {
            if (this.LongClicked != null)
            {
                this.LongClicked(sender, e);
            }
        }

        /// <summary>
        /// Like FireClicked, forwards the given sender and args as-is, whereas NotifyItemSelected
        /// builds its own args.
        /// </summary>
        public void NotifyItemSelected2(object sender, EventArgs e)
        {
            if (this.ItemSelected2 != null)
            {
                this.ItemSelected2(sender, e);
            }
        }
    }
}
