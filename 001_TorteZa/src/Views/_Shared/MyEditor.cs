namespace TorteZa.Views._Shared
{
    using System;

    using Interfaces;

    using Xamarin.Forms;

    /// <summary>
    /// Handles the keyboard report of a MyEditor.
    /// </summary>
    /// <param name="sender">The editor.</param>
    /// <param name="height">The screen height hidden by the keyboard, in pixels.</param>
    /// <param name="screen">The screen height, in pixels.</param>
    /// <param name="isVisible">Whether the keyboard is open.</param>
    public delegate void KeyboardHeightCountedHandler(object sender, int height, int screen, bool isVisible);

    /// <summary>
    /// The my editor. Its renderer applies the font asset and line count, measures the text when
    /// IsNeedToMeasure is set, and reports the soft keyboard through OnKeyboardHeightCounted.
    /// </summary>
    public class MyEditor : Editor, IMeasureCountable
    {
        /// <summary>
        /// Raised by the renderer when the keyboard opens or closes, or its height changes.
        /// </summary>
        public event KeyboardHeightCountedHandler OnKeyboardHeightCounted;

        /// <summary>
        /// The renderer listens to this to focus the native editor.
        /// </summary>
        public event Action FocusRequest;

        /// <summary>
        /// The font asset name; null means the renderer's default font.
        /// </summary>
        public string FontAssetName { get; set; }

        /// <summary>
        /// The number of text lines the editor shows; 0 leaves it to the platform.
        /// </summary>
        public int LineCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the renderer leaves out the editor border.
        /// </summary>
        public bool IsNoBorder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the renderer measures the text into
        /// CountedWidth and CountedHeight, again on every height change.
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

        /// <summary>
        /// The measured height before the last measuring, in pixels.
        /// </summary>
        public double CountedHeightPrev { get; set; }

        /// <summary>
        /// Set by the renderer once it listens to FocusRequest, so it subscribes only once.
        /// </summary>
        public bool IsFocuseInitiated { get; set; }

        /// <summary>
        /// When the editor was last touched; the renderer reports the keyboard only shortly after.
        /// </summary>
        public DateTime LastClickedTime { get; set; }

        /// <summary>
        /// The last hidden screen height the renderer saw, so it reports only changes.
        /// </summary>
        public int LastHeightValue { get; set; }

        /// <summary>
        /// Asks the renderer to focus the native editor.
        /// </summary>
        public void FireFocusRequest()
        {
            this.FocusRequest?.Invoke();
        }

        /// <summary>
        /// Raises OnKeyboardHeightCounted with this editor as the sender.
        /// </summary>
        public void FireKeyboardHeightCounted(int height, int screen, bool isVisible)
        {
            this.OnKeyboardHeightCounted?.Invoke(this, height, screen, isVisible);
        }
    }
}
