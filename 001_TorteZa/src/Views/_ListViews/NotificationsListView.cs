/*
 * Holds a bindable list of Notification and a loading flag, and raises header, item and person
 * events through null-conditional invokes, so calling any Notify method with no subscriber does
 * nothing. Unlike the other list views here, it has no lock: IsLoading is a plain field that is
 * read and written directly.
 */
using System;
using System.Collections.Generic;
using TorteZa.Models.ElraTor;
using Xamarin.Forms;

namespace TorteZa.Views._ListViews
{
    public class NotificationsListView : View
    {
        /// <summary>
        /// The default list is created once and shared by every instance that never sets Items.
        /// </summary>
        public readonly static BindableProperty ItemsProperty = BindableProperty.Create(
            nameof(Items), typeof(IEnumerable<Notification>), typeof(NotificationsListView), new List<Notification>(),
            BindingMode.OneWay);

        public int DisplayHeight;
        public int DisplayWidth;
        public int SquareHeightMiddle;
        public int SquareWidthMiddle;
        private bool IsLoading;


        public IEnumerable<Notification> Items
        {
            get { return (IEnumerable<Notification>) GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }


        public event EventHandler<EventArgs> HeaderClicked;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public event EventHandler<SelectedItemChangedEventArgs> PersonClicked;


        public bool getIsLoading()
        {
            return IsLoading;
        }

        public void NotifyHeaderClicked()
        {
            HeaderClicked?.Invoke(this, new EventArgs());
        }

        public void NotifyItemSelected(object item)
        {
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item));
        }

        public void NotifyPersonClicked(object item)
        {
            // The person is passed as the SelectedItem of the event args, not as a separate id.
            PersonClicked?.Invoke(this, new SelectedItemChangedEventArgs(item));
        }

        public void setIsLoading(bool state)
        {
            IsLoading = state;
        }
    }
}
