namespace TorteZa.Views._UserControls
{
    using _Shared;

    using Xamarin.Forms;

    /// <summary>
    /// The tl search item.
    /// </summary>
    public class TLSearchItem : RelativeLayout
    {
        /// <summary>
        /// The row height.
        /// </summary>
        private const int RowHeight = 50;

        /// <summary>
        /// The lbl title.
        /// </summary>
        private readonly MyLabel lblTitle;

        /// <summary>
        /// Initializes a new instance of the <see cref="TLSearchItem"/> class.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="view">
        /// The view.
        /// </param>
        /// <param name="secondView">
        /// The second view.
        /// </param>
        /// <param name="thirdView">
        /// The third view.
        /// </param>
        public TLSearchItem(string title, View view, View secondView = null, View thirdView = null)
        {
            // The leading space and trailing colon are added here, so callers pass the bare title.
            this.lblTitle = new MyLabel { Text = " " + title + ":", VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };
            this.Children.Add(this.lblTitle, Constraint.RelativeToParent(parent => parent.Width / 40), Constraint.Constant(7), Constraint.RelativeToParent(x => (x.Width * 1) / 5), Constraint.Constant(RowHeight));
            // The view spans the row below the title with a 10-unit margin each side; on a
            // 360-wide parent it is 340 wide at x 10.
            this.Children.Add(view, Constraint.Constant(10), Constraint.Constant(40), Constraint.RelativeToParent(parent => parent.Width - 20), Constraint.Constant(RowHeight));
            if (secondView != null)
            {
                // The second view starts directly under the first and matches its width, but is
                // placed at x 0 rather than 10.
                this.Children.Add(secondView, Constraint.Constant(0), Constraint.RelativeToView(view, (x, y) => y.Y + y.Height), Constraint.RelativeToView(view, (x, y) => x.Width), Constraint.Constant(RowHeight));
                // Two stacked rows need the taller height; thirdView is never placed, so it takes
                // no space.
                this.HeightRequest = 150;
            }
            else
            {
                // One row: title at y 7 plus the view at y 40 with height 50 fits within 90.
                this.HeightRequest = 90;
            }

            this.BackgroundColor = Color.White;
        }
    }
}
