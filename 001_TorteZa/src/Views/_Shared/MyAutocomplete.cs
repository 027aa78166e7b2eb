namespace TorteZa.Views._Shared
{
    using Syncfusion.SfAutoComplete.XForms;

    using Xamarin.Forms;

    /// <summary>
    /// The my autocomplete.
    /// </summary>
    public class MyAutocomplete : SfAutoComplete
    {
        /// <summary>
        /// Gets or sets the font size.
        /// </summary>
        public float FontSize { get; set; } = 12;

        /// <summary>
        /// The font asset name.
        /// </summary>
        public string FontAssetName { get; set; }

        /// <summary>
        /// This plain property is not bindable; font size, asset name and colour are only stored
        /// here for other code to read.
        /// </summary>
        public Color TextColor { get; set; }
    }
}
