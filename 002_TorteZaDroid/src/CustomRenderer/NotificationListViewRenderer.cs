/*
 * Shows NotificationsListView on Android through a Telerik RadListView. On attach it creates the
 * native list, builds a NotificationsDataSourceAdapter over the element's items, adds an automatic
 * load-on-demand behavior whose listener is shared with the adapter, and wires item clicks. When
 * the element's Items property changes, the adapter's list is merged with the new items by
 * notification ID rather than replaced. Every method catches its own exceptions and shows the
 * message in a toast on the main thread.
 */
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Com.Telerik.Widget.List;
using System;
using System.Collections.Generic;
using System.Linq;
using TorteZa.Models;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._ListViews;
using Xamarin.Forms;
using Notification = TorteZa.Models.ElraTor.Notification;


using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(NotificationsListView), typeof(TorteZa.Droid.CustomRenderer.NotificationListViewRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    class NotificationListViewRenderer : ViewRenderer<NotificationsListView, Com.Telerik.Widget.List.RadListView>
    {
        /// <summary>
        /// Builds the adapter from the current Element; it runs when a property change finds no
        /// adapter, as when Items was null at attach time.
        /// </summary>
        public void SetAdapter() {
            try {
                NotificationsDataSourceAdapter listViewDataSourceAdapter =
                    new NotificationsDataSourceAdapter(Forms.Context as Activity, Element, Control);

                Control.SetAdapter(listViewDataSourceAdapter);

                SetBehaviors(listViewDataSourceAdapter);
            }
            catch (System.Exception e) {
                Device.BeginInvokeOnMainThread(() => {
                    DependencyService.Get<Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions {
                        Title = "SetAdapter",
                        Description = e.Message,
                        IsClickable = false
                    });
                });
            }
        }

        /// <summary>
        /// Takes the element from e.NewElement; otherwise the same steps as SetAdapter().
        /// </summary>
        public void SetAdapter(ElementChangedEventArgs<NotificationsListView> e)
        {
            try {
                NotificationsDataSourceAdapter listViewDataSourceAdapter =
                    new NotificationsDataSourceAdapter(Forms.Context as Activity, e.NewElement, Control);

                Control.SetAdapter(listViewDataSourceAdapter);

                SetBehaviors(listViewDataSourceAdapter);
            }
            catch (System.Exception eC) {
                Device.BeginInvokeOnMainThread(() => {
                    DependencyService.Get<Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions {
                        Title = "SetAdapter",
                        Description = eC.Message,
                        IsClickable = false
                    });
                });
            }
        }

        public void SetBehaviors(NotificationsDataSourceAdapter listViewDataSourceAdapter)
        {
            try
            {
                LoadOnDemandBehavior loadOnDemandBehavior = new LoadOnDemandBehavior();
                Control.AddBehavior(loadOnDemandBehavior);
                // In Automatic mode the behavior asks for more items by itself as the user scrolls
                // to the end of the list.
                loadOnDemandBehavior.Mode = Com.Telerik.Widget.List.LoadOnDemandBehavior.LoadOnDemandMode.Automatic;

                NotificationListLoadListener listLoadListener = new NotificationListLoadListener(listViewDataSourceAdapter, Element, loadOnDemandBehavior);
                loadOnDemandBehavior.AddListener(listLoadListener);
                // The adapter keeps both the listener and the behavior so it can reach them later.
                listViewDataSourceAdapter.loadListener = listLoadListener;
                listViewDataSourceAdapter.loadOnDemandBehavior = loadOnDemandBehavior;

            }
            catch (Exception e) {
                Device.BeginInvokeOnMainThread(() => {
                    DependencyService.Get<Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions {
                        Title = "SetBehaviors",
                        Description = e.Message,
                        IsClickable = false
                    });
                });
            }
        }
        protected override void OnElementChanged(ElementChangedEventArgs<NotificationsListView> e)
        {
            try {
                base.OnElementChanged(e); // always invoke base first

                if (Control == null) {
                    // The native list is made only once; later element changes reuse it.
                    Com.Telerik.Widget.List.RadListView nativeListView = new Com.Telerik.Widget.List.RadListView(Forms.Context);
                    SetNativeControl(nativeListView);
                }

                if (e.OldElement != null) {
                    // The old handler is detached before the new one is attached, so the control
                    // holds one click subscription and a click is not handled twice.
                    Control.ItemClick -= clicked;
                }

                if (e.NewElement != null) {
                    // Without items no adapter is set now; the first property change then builds
                    // one through SetAdapter().
                    if (e.NewElement.Items != null) {
                        this.SetAdapter(e);
                    }

                    Control.ItemClick += clicked;
                }
            } catch (System.Exception ex) {
                Device.BeginInvokeOnMainThread(() => {
                    DependencyService.Get<Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions {
                        Title = "OnElementChanged",
                        Description = ex.Message,
                        IsClickable = false
                    });
                });
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            try {
                base.OnElementPropertyChanged(sender, e);

                // On every property change a missing adapter is built from the current element
                // before the change itself is handled.
                NotificationsDataSourceAdapter dsAdapter = Control.GetAdapter() as NotificationsDataSourceAdapter;
                if (dsAdapter == null) {
                    SetAdapter();
                    dsAdapter = Control.GetAdapter() as NotificationsDataSourceAdapter;
                }

                // An Items change first stamps the view model's LastScrolledDate with the current
                // time; the cast expects the BindingContext to be a NotificationsListViewModel.
                // Existing wrappers are then kept: new IDs are inserted at their index, known IDs
                // are moved into place, and IDs no longer present are removed afterwards.
                if (e.PropertyName == NotificationsListView.ItemsProperty.PropertyName) {
                    (dsAdapter.element.BindingContext as NotificationsListViewModel).LastScrolledDate = DateTime.Now;
                    // IDs the adapter held before the merge; items inserted during the loop are
                    // not added to this set.
                    HashSet<string> notifSetIDsAdapter = new HashSet<string>();
                    foreach (NotificationWrapper nw in dsAdapter.Items) {
                        notifSetIDsAdapter.Add(nw.Notification.ID);
                    }

                    // Example: adapter [A, B, C], new items [D, A, C]: D is inserted at 0 giving
                    // [D, A, B, C]; A already sits at 1; C is found at 3 and moved to 2 giving [D,
                    // A, C, B]; the removal loop then drops B.
                    int i = -1;
                    HashSet<string> notifSetIDsElem = new HashSet<string>();
                    foreach (Notification notif in Element.Items) {
                        notifSetIDsElem.Add(notif.ID);
                        i++;
                        if (notifSetIDsAdapter.Contains(notif.ID)) {
                            // When an ID is already in the adapter but the item at the same index
                            // is another one (a stale one before it), the ID's own item is moved
                            // to this index; the removal below then finds the stale one.
                            Notification shown = ((NotificationWrapper) dsAdapter.GetItem(i)).Notification;
                            if (notif.ID != shown.ID) {
                                // The scan starts at i because every index below i already matches
                                // the new list in order.
                                int k = i;
                                while (((NotificationWrapper) dsAdapter.GetItem(k)).Notification.ID != notif.ID) k++;
                                dsAdapter.Add(i, dsAdapter.Remove(k));
                            }
                            continue;
                        }
                        else {
                            dsAdapter.Add(i, new NotificationWrapper(notif));
                        }
                    }

                    // After a removal j-- reads the same index again, since the next item has
                    // shifted into it.
                    for (int j = 0; j < dsAdapter.ItemCount; j++) {
                        NotificationWrapper aNotifWrapper = (NotificationWrapper) dsAdapter.GetItem(j);
                        if (!notifSetIDsElem.Contains(aNotifWrapper.Notification.ID)) {
                            dsAdapter.Remove(aNotifWrapper);
                            j--;
                        }
                    }

                    // Redraws the list after the merge, then tells the list its load-on-demand
                    // request has finished.
                    dsAdapter.NotifyDataSetChanged();

                    dsAdapter.NotifyLoadingFinished();
                }
            } catch (System.Exception exc) {
                Device.BeginInvokeOnMainThread(() => {
                    DependencyService.Get<Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions {
                        Title = "OnElementPropertyChanged",
                        Description = exc.Message,
                        IsClickable = false
                    });
                });
            }
        }

        /// <summary>
        /// Maps the clicked position to its notification through the adapter; only notifications
        /// with a non-negative OwnerId are passed on to the element.
        /// </summary>
        private void clicked(object sender, Com.Telerik.Widget.List.RadListView.ItemClickEventArgs e)
        {
            try {
                Notification notifElement = ((NotificationWrapper) (Control.GetAdapter() as NotificationsDataSourceAdapter).GetItem(e.P0))
                    .Notification;

                if (notifElement.OwnerId >= 0) {
                    Element.NotifyItemSelected(notifElement);
                }
            } catch ( System.Exception ex ) {
                Device.BeginInvokeOnMainThread(() => {
                    DependencyService.Get<Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions {
                        Title = "OnElementChanged",
                        Description = ex.Message,
                        IsClickable = false
                    });
                });
            }
        }
    }
}
