namespace TorteZa.Views._Shared
{
    using Xamarin.Forms;

    /// <summary>
    /// The my date picker.
    /// </summary>
    public class MyDatePicker : DatePicker
    {
        /// <summary>
        /// Gets or sets the font size.
        /// </summary>
        public float FontSize { get; set; } = 12;

        /// <summary>
        /// Initializes a new instance of the <see cref="MyDatePicker"/> class.
        /// </summary>
        public MyDatePicker()
        {
            // Set here so every instance starts white unless a caller overrides it.
            this.BackgroundColor = Color.White;
        }

        /// <summary>
        /// The font asset name.
        /// </summary>
        public string FontAssetName { get; set; }

        /// <summary>
        /// This plain property hides the inherited TextColor, so it is not bindable and does not
        /// style the picker by itself.
        /// </summary>
        public Color TextColor { get; set; }
    }
}
