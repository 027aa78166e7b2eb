/*
 * Styles the Android text box that draws MyEntry2 and reports the on-screen keyboard height to the
 * element. On attach it sets background, colours, font size and padding, then listens to global
 * layout passes of the parent renderer's view tree. Each pass compares the window's visible frame
 * with the root view height, and only a change in that difference is passed on through
 * FireKeyboardHeightCounted.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using TorteZa.Droid.CustomRenderer;
using TorteZa.Helpers;
using TorteZa.ViewModels;
using TorteZa.ViewModels.ChatPages;
using TorteZa.Views;
using TorteZa.Views._Shared;
using Color = Android.Graphics.Color;
using Stream = System.IO.Stream;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MyEntry2), typeof(MyEntry2Renderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MyEntry2Renderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e); // always invoke base first

            // do your customizations here           
            if (Control == null) {
                return;
            }

            this.SetBackgroundResource(Resource.Drawable.RoundBlackWhiteBack);
            var myE = (MyEntry2) Element;
            // An unset colour (R of -1) gives white, as in the editor.
            if (Element.BackgroundColor.R > -1)
                Control.SetBackgroundColor(new Android.Graphics.Color((int) (Element.BackgroundColor.R * 255), (int) (Element.BackgroundColor.G * 255), (int) (Element.BackgroundColor.B * 255)));
            else
                Control.SetBackgroundColor(new Android.Graphics.Color(255, 255, 255));
            // The text colour has no unset branch and loses its alpha the same way as the
            // background.
            Control.SetTextColor(new Android.Graphics.Color((int) (myE.TextColor.R * 255), (int) (myE.TextColor.G * 255), (int) (myE.TextColor.B * 255)));
            Control.TextSize = (float)myE.FontSize;
            Control.SetHintTextColor(Android.Graphics.Color.Gray);
            Control.SetPadding(12,0,0,0);
            // The layout listener is added to the renderer, the control's parent.
            var parentRenderer = Control.Parent as EntryRenderer;
            // The listener is only added when the control's parent is an EntryRenderer; otherwise
            // no keyboard heights are reported.
            if( parentRenderer != null ) parentRenderer.ViewTreeObserver.GlobalLayout += parentRenderer_LayoutChange;
        }

        /// <summary>
        /// Static, so one value is shared by every MyEntry2Renderer: a height already seen by one
        /// entry is not reported again by another.
        /// </summary>
        private static int lastKeyboardHeight = 0;

        private void parentRenderer_LayoutChange(object sender, System.EventArgs e) {
            // Any exception in a layout pass is swallowed by the empty catch, so that pass reports
            // nothing.
            try {
                Android.Graphics.Rect r = new Android.Graphics.Rect();
                var parentRenderer = Control.Parent as EntryRenderer;
                if (parentRenderer == null) {
                    return;
                }

                if (!parentRenderer.CanResolveLayoutDirection()) {
                    return;
                }
                // Fills r with the part of the window that system bars and the keyboard leave
                // visible.
                parentRenderer.GetWindowVisibleDisplayFrame(r);

                var screenHeight = parentRenderer.RootView.Height;
                // Example: a root height of 2000 with a visible frame from 50 to 1200 gives 2000 −
                // 1150 = 850; with no keyboard a frame from 50 to 2000 gives 50, the status bar
                // alone.
                var keyboardHeight = screenHeight - (r.Bottom - r.Top);

                var myE = ((MyEntry2)Element);

                // fire listeners only when height changes
                if ((lastKeyboardHeight != keyboardHeight)) {
                    lastKeyboardHeight = keyboardHeight;
                    // The third argument marks the keyboard as open when it covers more than a
                    // third of the root height; with 2000 the integer limit is 666, so 850 counts
                    // as open and 50 does not.
                    myE.FireKeyboardHeightCounted(keyboardHeight, screenHeight, keyboardHeight > screenHeight / 3);
                    if (keyboardHeight > screenHeight / 3) {
                        // Moves the cursor into the visible text region once the keyboard is
                        // judged open.
                        this.Control.MoveCursorToVisibleOffset();
                    }
                }
            }
            catch {
            }
        }

        /// <summary>
        /// The layout listener goes with the renderer, so a closed page no longer hears layouts.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                ViewTreeObserver.GlobalLayout -= parentRenderer_LayoutChange;
            base.Dispose(disposing);
        }
    }
}
