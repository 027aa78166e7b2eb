/*
 * Builds a results page whose main content is a grid of users bound to "LoadedUsers", plus an
 * activity indicator tied to IsLoading. When the binding context implements INotificationError, an
 * error label is added above the grid, and the grid's top edge follows the label's visibility.
 * Controls are created lazily and sized from the page's Width and Height when first read. Tapping
 * a user sends "PersonWasTapped" with the UserV1. PageIsShown is switched only for binding
 * contexts that implement IPageIsShownContainer.
 */
using TorteZa.Interfaces;
using TorteZa.Models;
using TorteZa.ViewModels.UserListPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using Xamarin.Forms;

namespace TorteZa.Views.UserListPages
{
    public class SearchResultScreenPage2 : BaseScreenPage
    {
        private ActivityIndicator _ai;
        public ActivityIndicator AI
        {
            get
            {
                if (_ai == null)
                {
                    _ai = new ActivityIndicator();
                    _ai.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
                    // Both properties are bound to IsLoading, so the spinner is hidden whenever it
                    // is not running.
                    _ai.SetBinding(ActivityIndicator.IsVisibleProperty, "IsLoading");
                }
                return _ai;
            }
            set { _ai = value; }
        }

        private readonly int gap = 4;
        private PersonGridListView _scrollMainRegion;
        public PersonGridListView ScrollMainRegion2
        {
            get
            {
                if (_scrollMainRegion == null)
                {
                    // Example: Width 360 divides by 3, giving 122*118/85 = 169, minus 2 = 167.
                    // Width 361 gives 123*118/85 = 170, minus 2 = 168.
                    var squareHeight = ((Width % 3 == 0) ? (int) (Width/3 + 2) : ((int)(Width / 3))+3)*118/85-2;
                    // ShowRange is read from the binding context only once, at creation. Changing
                    // the context later leaves it as it was.
                    _scrollMainRegion = new PersonGridListView() { SquareWidthMiddle = (int)(Width / 3), SquareHeightMiddle = squareHeight, DisplayWidth = (int)Width, DisplayHeight = (int)Height, VerticalOptions = LayoutOptions.FillAndExpand, ShowRange = BindingContext is IntersectionsScreenViewModel};
                    _scrollMainRegion.SetBinding(PersonGridListView.ItemsProperty, "LoadedUsers");
                    _scrollMainRegion.ItemSelected += (sender, e) =>
                    {
                        MessagingCenter.Send(this, "PersonWasTapped", (UserV1)e.SelectedItem);
                    };
                }
                return _scrollMainRegion;
            }
        }

        private MyLabel lblErrorNotification;
        public MyLabel LblErrorNotification
        {
            get
            {
                if (lblErrorNotification == null)
                {
                    // The single value gives the same margin on all four sides, half of
                    // SquareSizeUp.
                    lblErrorNotification = new MyLabel(){Margin = SquareSizeUp / 2 };
                    lblErrorNotification.SetBinding(Label.TextProperty, "NotificationError");
                    lblErrorNotification.SetBinding(IsVisibleProperty, "IsShowNotificationError");
                }

                return lblErrorNotification;
            }
        }

        protected override void InitControls()
        {
            var layout = this.RelativeLayoutMainRegion;
            if (BindingContext is INotificationError)
            {
                layout.Children.Add(LblErrorNotification, Constraint.Constant(0), Constraint.Constant(SquareSizeUp));
                // When the label is visible the grid starts below it plus TopMargin; when hidden
                // it starts at the label's Y. The grid's height stays Height - SquareSizeUp in
                // both cases.
                layout.Children.Add(ScrollMainRegion2, Constraint.Constant(0), Constraint.RelativeToView(LblErrorNotification, (p, x) => x.IsVisible ? x.Height + x.Y + TopMargin : x.Y), Constraint.Constant(Width), Constraint.Constant(Height - SquareSizeUp));
            }
            else
            {
                layout.Children.Add(ScrollMainRegion2, Constraint.Constant(0), Constraint.Constant(SquareSizeUp), Constraint.Constant(Width), Constraint.Constant(Height - SquareSizeUp));
            }
            // The base setup runs only after this page's children have been added.
            base.InitControls();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is IPageIsShownContainer)
            {
                // The lock object is static, so every instance of this page shares the same lock.
                lock (lockObject)
                {
                    ((IPageIsShownContainer) BindingContext).PageIsShown = true;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is IPageIsShownContainer)
            {
                lock (lockObject)
                {
                    ((IPageIsShownContainer)BindingContext).PageIsShown = false;
                }
            }
        }
        private string pageTitle;
        private static readonly object lockObject = new object();
    }
}
