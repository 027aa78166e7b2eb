namespace TorteZa.Views._Shared
{
    using Interfaces;

    using Xamarin.Forms;

    /// <summary>
    /// The my label. Its renderer applies the font asset, the underline and the two-line ellipsis,
    /// and when IsNeedToMeasure is set stores the measured size.
    /// </summary>
    public class MyLabel : Label, IMeasureCountable
    {
        /// <summary>
        /// The font asset name; null means the renderer's default font.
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
        /// CountedWidth and CountedHeight.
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
