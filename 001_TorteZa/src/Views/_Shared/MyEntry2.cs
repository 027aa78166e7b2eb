namespace TorteZa.Views._Shared
{
    using Xamarin.Forms;

    /// <summary>
    /// Handles the keyboard report of a MyEntry2; unlike the editor's, it gets no sender.
    /// </summary>
    /// <param name="height">The screen height hidden by the keyboard, in pixels.</param>
    /// <param name="screen">The screen height, in pixels.</param>
    /// <param name="isVisible">Whether the keyboard is open.</param>
    public delegate void KeyboardHeightCountedHandler2(int height, int screen, bool isVisible);

    /// <summary>
    /// The entry whose renderer reports the soft keyboard through OnKeyboardHeightCounted.
    /// </summary>
    public class MyEntry2 : Entry
    {
        /// <summary>
        /// Raised by the renderer when the keyboard opens or closes, or its height changes.
        /// </summary>
        public event KeyboardHeightCountedHandler2 OnKeyboardHeightCounted;

        /// <summary>
        /// Raises OnKeyboardHeightCounted.
        /// </summary>
        public void FireKeyboardHeightCounted(int height, int screen, bool isVisible)
        {
            this.OnKeyboardHeightCounted?.Invoke(height, screen, isVisible);
        }
    }
}
