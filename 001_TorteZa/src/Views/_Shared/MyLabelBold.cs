namespace TorteZa.Views._Shared
{
    using Interfaces;

    using Xamarin.Forms;

    /// <summary>
    /// The bold label. It is not a MyLabel, so the forms that sum measured heights can give it
    /// its own margin; it has the same renderer features.
    /// </summary>
    public class MyLabelBold : Label, IMeasureCountable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MyLabelBold"/> class.
        /// </summary>
        public MyLabelBold()
        {
            // The renderer draws with the font asset, so the bold font file is what makes it bold.
            this.FontAssetName = Constant.TahomaBoldFont;
        }

        /// <summary>
        /// The font asset name; the bold font unless a caller sets another.
        /// </summary>
        public string FontAssetName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text is underlined.
        /// </summary>
        public bool IsUnderlined { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text is cut to two lines with an ellipsis.
        /// </summary>
        public bool IsEllipsizedWithTwoLines { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the renderer measures the text into
        /// CountedWidth and CountedHeight, again after every property change.
        /// </summary>
        public bool IsNeedToMeasure { get; set; }

        /// <summary>
        /// The measured width in pixels, set by the renderer; 0 until measured.
        /// </summary>
        public double CountedWidth { get; set; }

        /// <summary>
        /// The measured height in pixels, set by the renderer; 0 until measured.
        /// </summary>
        public double CountedHeight { get; set; }
    }
}
