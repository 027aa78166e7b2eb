/*
 * Holds a bindable sequence of UserV1 and a loading flag, and raises header-click and
 * item-selection events when its Notify methods are called. Items reads and writes through
 * ItemsProperty, and the flag is guarded by a static lock that every instance shares.
 */
using System;
using System.Collections.Generic;
using TorteZa.Models;
using Xamarin.Forms;

namespace TorteZa.Views._ListViews
{
    public class ActiveSearchListView : View
    {
        private readonly static object locker = new object();

        /// <summary>
        /// The default list is built once, so every instance that never sets Items shares that same
        /// list object.
        /// </summary>
        public readonly static BindableProperty ItemsProperty = BindableProperty.Create(
    nameof(Items), typeof(IEnumerable<UserV1>), typeof(ActiveSearchListView), new List<UserV1>(),
    BindingMode.OneWay);

        public int DisplayHeight;
        public int DisplayWidth;
        public int SquareHeightMiddle;
        public int SquareWidthMiddle;
        private bool IsLoading;


        public IEnumerable<UserV1> Items
        {
            get { return (IEnumerable<UserV1>) GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }


        public event EventHandler<EventArgs> HeaderClicked;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;


        public bool getIsLoading()
        {
            lock (locker)
            {
                return IsLoading;
            }
        }

        public void NotifyHeaderClicked()
        {
            // HeaderClicked is invoked without a null check, so a handler must be attached first
            // or this throws NullReferenceException.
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
