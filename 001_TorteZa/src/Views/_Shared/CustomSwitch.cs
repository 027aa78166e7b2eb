namespace TorteZa.Views._Shared
{
    using Xamarin.Forms;

    /// <summary>
    /// The custom switch.
    /// </summary>
    public class CustomSwitch : Switch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomSwitch"/> class.
        /// </summary>
        public CustomSwitch()
        {
            // StartAndExpand keeps the switch at the left of its row while letting it claim spare
            // space.
            this.HorizontalOptions = LayoutOptions.StartAndExpand;
            this.VerticalOptions = LayoutOptions.StartAndExpand;
        }
    }
}
