/*
 * Holds a bindable list of Message and a header string, and raises header, item and scroll events
 * on request. Header and Items both go through bindable properties, so either can be set by
 * binding. The loading flag is guarded by a static lock that all instances share.
 */
using System;
using System.Collections.Generic;
using TorteZa.Models.ElraTor;
using Xamarin.Forms;

namespace TorteZa.Views._ListViews
{
    public class MessageListView : View
    {
        private readonly static object locker = new object();
        public readonly static BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(MessageListView), "", BindingMode.OneWay);
        /// <summary>
        /// The default list is built once and shared by every instance that leaves Items unset.
        /// </summary>
        public readonly static BindableProperty ItemsProperty = BindableProperty.Create(
            nameof(Items), typeof(IEnumerable<Message>), typeof(MessageListView), new List<Message>(),
            BindingMode.OneWay);

        public int DisplayHeight;
        public int DisplayWidth;
        public int SquareHeightMiddle;
        public int SquareWidthMiddle;
        private bool IsLoading;

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public IEnumerable<Message> Items
        {
            get { return (IEnumerable<Message>) GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public event EventHandler<EventArgs> HeaderClicked;
        public event EventHandler ScrolledToEnd;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public void ScrollToEnd()
        {
            // The event is raised with a null sender and empty args, so a handler learns only that
            // a scroll to the end was requested. With no handler attached, nothing happens.
            ScrolledToEnd?.Invoke(null, EventArgs.Empty);
        }


        public bool getIsLoading()
        {
            lock (locker)
            {
                return IsLoading;
            }
        }

        public void NotifyHeaderClicked()
        {
            // This throws NullReferenceException if no HeaderClicked handler is attached.
            HeaderClicked(this, new EventArgs());
        }

        public void NotifyItemSelected(object item)
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, new SelectedItemChangedEventArgs(item));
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
