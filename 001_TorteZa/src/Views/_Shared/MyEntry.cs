namespace TorteZa.Views._Shared
{
    using Xamarin.Forms;

    /// <summary>
    /// The my entry.
    /// </summary>
    public class MyEntry : Entry
    {
        /// <summary>
        /// The font asset name; null means the renderer's default font.
        /// </summary>
        public string FontAssetName { get; set; }
    }
}
