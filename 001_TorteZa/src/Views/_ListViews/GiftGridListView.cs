/*
 * Holds a bindable sequence of int items and a loading flag, and raises header-click and
 * item-selection events when its Notify methods are called. The selected item reaches handlers as
 * whatever object the caller passed, inside SelectedItem. The flag is read and written under a
 * static lock that all instances share.
 */
using System;
using System.Collections.Generic;
using TorteZa.Models;
using Xamarin.Forms;

namespace TorteZa.Views._ListViews
{
    public class GiftGridListView : View
    {
        private readonly static object locker = new object();

        /// <summary>
        /// The default list is created once and shared by every instance that never sets Items.
        /// </summary>
        public readonly static BindableProperty ItemsProperty = BindableProperty.Create(
            nameof(Items), typeof(IEnumerable<int>), typeof(GiftGridListView), new List<int>(),
            BindingMode.OneWay);

        public int DisplayHeight;
        public int DisplayWidth;
        public int SquareHeightMiddle;
        public int SquareWidthMiddle;
        private bool IsLoading;

        public IEnumerable<int> Items
        {
            get { return (IEnumerable<int>) GetValue(ItemsProperty); }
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
            // A HeaderClicked handler must be attached before this is called, because there is no
            // null check.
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
