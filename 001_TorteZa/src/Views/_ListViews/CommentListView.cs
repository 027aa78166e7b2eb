/*
 * Holds a bindable list of Comment together with header data (text, name, avatar and image URIs)
 * and a set of deleted comment ids, and relays user actions as events. Each Notify method raises
 * one event with this view as sender, while ScrollToEnd raises ScrolledToEnd with a null sender.
 * The delete, item and person events are skipped when no handler is attached, but the three header
 * events need one. The loading flag is guarded by a static lock that all instances share.
 */
using System;
using System.Collections.Generic;
using TorteZa.Models.ElraTor;
using Xamarin.Forms;

namespace TorteZa.Views._ListViews
{
    public class CommentListView : View
    {
        private readonly static object locker = new object();
        /// <summary>
        /// The default set is created once and shared by every instance that never assigns
        /// DeletedItemsIds, so adding ids to it affects all such views. Changing the set in place
        /// also raises no property change, because SetValue is never called and the reference stays
        /// the same.
        /// </summary>
        public readonly static BindableProperty DeletedItemsIdsProperty = BindableProperty.Create(nameof(DeletedItemsIds), typeof(HashSet<string>), typeof(CommentListView), new HashSet<string>(),
    BindingMode.OneWay);

        /// <summary>
        /// The avatar and the image each default to a Uri built from
        /// Constant.ImagePathNoPhoto(false) when the type is initialized. The Uri constructor
        /// throws if that string is not a valid absolute URI, which would fail the class's static
        /// setup.
        /// </summary>
        public readonly static BindableProperty HeaderAvatarProperty = BindableProperty.Create(nameof(HeaderAvatar), typeof(Uri), typeof(CommentListView), new Uri(Constant.ImagePathNoPhoto(false)),
                            BindingMode.OneWay);

        public readonly static BindableProperty HeaderImageProperty = BindableProperty.Create(nameof(HeaderImage), typeof(Uri), typeof(CommentListView), new Uri(Constant.ImagePathNoPhoto(false)),
                    BindingMode.OneWay);
        public readonly static BindableProperty HeaderNameProperty = BindableProperty.Create(nameof(HeaderName), typeof(string), typeof(CommentListView), "",
            BindingMode.OneWay);

        public readonly static BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(CommentListView), "",
    BindingMode.OneWay);

        public readonly static BindableProperty ItemsProperty = BindableProperty.Create(
    nameof(Items), typeof(IEnumerable<Comment>), typeof(CommentListView), new List<Comment>(),
    BindingMode.OneWay);

        public int DisplayHeight;
        public int DisplayWidth;
        public int SquareHeightMiddle;
        public int SquareWidthMiddle;
        private bool IsLoading;

        public HashSet<string> DeletedItemsIds
        {
            get { return (HashSet<string>) GetValue(DeletedItemsIdsProperty); }
            set { SetValue(DeletedItemsIdsProperty, value); }
        }

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }


        public Uri HeaderAvatar
        {
            get { return (Uri) GetValue(HeaderAvatarProperty); }
            set { SetValue(HeaderAvatarProperty, value); }
        }

        public Uri HeaderImage
        {
            get { return (Uri) GetValue(HeaderImageProperty); }
            set { SetValue(HeaderImageProperty, value); }
        }

        public string HeaderName
        {
            get { return (string) GetValue(HeaderNameProperty); }
            set { SetValue(HeaderNameProperty, value); }
        }

        public IEnumerable<Comment> Items
        {
            get { return (IEnumerable<Comment>) GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }


        public event EventHandler ScrolledToEnd;
        public event EventHandler<Comment> DeleteRequested;
        public event EventHandler<EventArgs> HeaderAvatarClicked;

        public event EventHandler<EventArgs> HeaderControlClicked;

        public event EventHandler<EventArgs> HeaderPhotoClicked;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        /// <summary>
        /// Unlike ChatListView, the person arrives as an int id rather than as a wrapped object.
        /// </summary>
        public event EventHandler<int> PersonClicked;


        public void ScrollToEnd()
        {
            // The sender is null, so a handler cannot tell from it which CommentListView requested
            // the scroll. With no subscriber, nothing happens.
            ScrolledToEnd?.Invoke(null, EventArgs.Empty);
        }


        public bool getIsLoading()
        {
            lock (locker)
            {
                return IsLoading;
            }
        }

        public void NotifyDeleteRequested(Comment c)
        {
            if (DeleteRequested != null)
            {
                DeleteRequested(this, c);
            }
        }

        public void NotifyHeaderAvatarClicked()
        {
            // There is no null check here or in the control and photo header methods below, so
            // raising any of them with no subscriber throws NullReferenceException.
            HeaderAvatarClicked(this, new EventArgs());
        }

        public void NotifyHeaderControlClicked()
        {
            HeaderControlClicked(this, new EventArgs());
        }

        public void NotifyHeaderPhotoClicked()
        {
            HeaderPhotoClicked(this, new EventArgs());
        }

        public void NotifyItemSelected(object item)
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, new SelectedItemChangedEventArgs(item));
            }
        }

        public void NotifyPersonClicked(int personId)
        {
            if (PersonClicked != null)
            {
                PersonClicked(this, personId);
            }
        }

        public void setIsLoading(bool state)
        {
            lock (locker)
            {
                IsLoading = state;
            }
        }
    }
}
