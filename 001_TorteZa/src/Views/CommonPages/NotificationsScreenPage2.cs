/*
 * Builds the notifications screen: a list bound to the view model's "Notifications" collection
 * and, when the binding context implements INotificationError, an error label placed above it.
 * Both controls are created once, on first access through their properties, so InitControls and
 * the layout constraints use the same instances. Tapping a person in the list publishes
 * "PersonWasTapped" with that person's id through MessagingCenter. OnAppearing and OnDisappearing
 * switch the view model's PageIsShown flag so it knows whether the screen is on display.
 */
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using Xamarin.Forms;
using TorteZa.Interfaces;
using TorteZa.ViewModels.CommonPages;

namespace TorteZa.Views.CommonPages
{
    public class NotificationsScreenPage2 : BaseScreenPage
    {
        /// <summary>
        /// Created on first read of ListNotifications; the field stays null until then.
        /// </summary>
        private NotificationsListView _listNotifications;
        private MyLabel lblErrorNotification;

        public NotificationsScreenPage2()
        {
            PageTitle = "Уведомления";
        }

        public NotificationsListView ListNotifications
        {
            get
            {
                if (_listNotifications == null)
                {
                    _listNotifications = new NotificationsListView() { VerticalOptions = LayoutOptions.FillAndExpand };
                    _listNotifications.SetBinding(NotificationsListView.ItemsProperty, "Notifications");
                    // The cast expects SelectedItem to hold a boxed int and throws
                    // InvalidCastException otherwise; the page itself is sent as the message
                    // sender.
                    _listNotifications.PersonClicked += (sender, e) => { MessagingCenter.Send(this, "PersonWasTapped", (int)e.SelectedItem); };
                }
                return _listNotifications;
            }
        }

        public MyLabel LblErrorNotification
        {
            get {
                if (lblErrorNotification == null)
                {
                    // The single number converts to a uniform Thickness, so the label gets half of
                    // SquareSizeUp on every side.
                    lblErrorNotification = new MyLabel() { Margin = SquareSizeUp / 2 };
                    lblErrorNotification.SetBinding(MyLabel.TextProperty, "NotificationError");
                    lblErrorNotification.SetBinding(MyLabel.IsVisibleProperty, "IsShowNotificationError");
                }
                return lblErrorNotification;
            }
        }

        protected override void InitControls()
        {

            var mainColumns = RelativeLayoutMainRegion;

            // BindingContext must already be set here; if it is null, or does not implement
            // INotificationError, the list is laid out with no error label.
            if (BindingContext is INotificationError)
            {
                mainColumns.Children.Add(LblErrorNotification,
                                         Constraint.Constant(0),
                                         Constraint.Constant(SquareSizeUp));
                // The list's top follows the label: if the label is visible it sits below it plus
                // TopMargin, otherwise at the label's own Y. For example, Y=40, Height=30,
                // TopMargin=10 gives 80; with the label hidden it gives 40.
                mainColumns.Children.Add(ListNotifications,
                                         Constraint.Constant(0),
                                         Constraint.RelativeToView(LblErrorNotification, (p, x) => x.IsVisible ? x.Height + x.Y + TopMargin : x.Y),
                                         Constraint.Constant(Width),
                                         Constraint.Constant(Height - SquareSizeUp));
            }
            else
            {
                // With no error label, the list starts right under the settings button.
                mainColumns.Children.Add(ListNotifications,
                                         Constraint.Constant(0),
                                         Constraint.RelativeToView(CbtnSettingsControl, (p, x) => x.Y + x.Height),
                                         Constraint.Constant(Width),
                                         Constraint.Constant(Height - SquareSizeUp));
            }
            
            base.InitControls();            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The lock throws if BindingContext is null, and the cast throws if the context is not
            // a NotificationsListViewModel.
            lock (BindingContext)
            {
                ((NotificationsListViewModel) BindingContext).PageIsShown = true;
            }
        }

        protected override void OnDisappearing()
        {
            // The flag is cleared here without taking the lock that OnAppearing holds.
            base.OnDisappearing();
            ((NotificationsListViewModel) BindingContext).PageIsShown = false;
            
        }
    }
}
