/*
 * Holds a bindable sequence of Chat and a loading flag, and turns calls to its three Notify
 * methods into header, item and person events with this view as sender. The item and person events
 * wrap the given object in SelectedItemChangedEventArgs, so handlers read it from SelectedItem.
 */
using System;
using System.Collections.Generic;
using TorteZa.Models.ElraTor;
using Xamarin.Forms;

namespace TorteZa.Views._ListViews
{
    public class ChatListView : View
    {
        /// <summary>
        /// Public and static, so reads and writes of the flag on every ChatListView lock on this
        /// one object, and any other code that locks it delays those accesses.
        /// </summary>
        public static object locker = new object();

        public readonly static BindableProperty ItemsProperty = BindableProperty.Create(
            nameof(Items), typeof(IEnumerable<Chat>), typeof(ChatListView), new List<Chat>(),
            BindingMode.OneWay);

        public int DisplayHeight;
        public int DisplayWidth;
        public int SquareHeightMiddle;
        public int SquareWidthMiddle;
        private bool IsLoading;

        public IEnumerable<Chat> Items
        {
            get { return (IEnumerable<Chat>) GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public event EventHandler<EventArgs> HeaderClicked;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public event EventHandler<SelectedItemChangedEventArgs> PersonClicked;


        public bool getIsLoading()
        {
            lock (locker)
            {
                return IsLoading;
            }
        }

        public void NotifyHeaderClicked()
        {
            // HeaderClicked here and PersonClicked in NotifyPersonClicked are not null-checked, so
            // each needs a handler attached before it is raised.
            HeaderClicked(this, new EventArgs());
        }

        public void NotifyItemSelected(object item)
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, new SelectedItemChangedEventArgs(item));
            }
        }

        public void NotifyPersonClicked(object item)
        {
            PersonClicked(this, new SelectedItemChangedEventArgs(item));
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
