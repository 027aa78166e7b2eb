/*
 * Draws the shared MyEditor control as a native Android editor and reports measurements and
 * soft-keyboard changes back to the element. OnElementChanged applies the font, size, line count,
 * colors and hint, and hooks the element's focus request. When the native view sits inside an
 * EditorRenderer, it also watches global layouts to work out how much of the window is covered.
 * OnElementPropertyChanged re-measures when Height changes. Typefaces come from RenderHelper's
 * static cache, which the other renderers share, and the layout watcher is kept in a field so
 * Dispose can unhook it.
 */
using System;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Views._Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TorteZa.Droid.CustomRenderer;

using Android.Content;
using Android.Text.Method;
using Android.Views;
using Android.Graphics;

[assembly: ExportRenderer(typeof(MyEditor), typeof(MyEditorRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MyEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// The keyboard watcher added to the window's layouts; Dispose removes it.
        /// </summary>
        EventHandler layoutHandler;

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only a Height change triggers a re-measure, and only for editors that ask for it
            // through IsNeedToMeasure.
            if (e.PropertyName == MyEditor.HeightProperty.PropertyName)
            {
                var element = (MyEditor)Element;
                if (element.IsNeedToMeasure)
                {

                    // Measure(0, 0) passes an unspecified spec for both sides, so the view reports
                    // the size its text wants, not the size it was given.
                    Control.Measure(0, 0);
                    element.CountedWidth = Control.MeasuredWidth;
                    // The previous height must be saved before CountedHeight is overwritten. On
                    // the first measure, while it is still 0, it takes the new height, so measures
                    // of 120 and then 180 give prev 120 and current 120, then prev 120 and current
                    // 180.
                    if (element.CountedHeightPrev == 0)
                        element.CountedHeightPrev = Control.MeasuredHeight;
                    else
                        element.CountedHeightPrev = element.CountedHeight;
                    element.CountedHeight = Control.MeasuredHeight;
                }
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            var ed = (MyEditor)this.Element;
            // The flag lives on the element, so a new renderer for the same element does not add a
            // second focus handler.
            if (!ed.IsFocuseInitiated)
            {
                ed.IsFocuseInitiated = true;
                ed.FocusRequest += () =>
                {
                    // Обмануть редактор! написать в него текст !!!!
                    String t = Control.Text;
                    Control.Text = "";
                    Control.Text = t;

                    Control.RequestFocus();
                };
            }
            // Falls back to tahoma.ttf when no font is named; each asset is loaded from disk once
            // and afterwards taken from the shared cache.
            var CustomFontName = ed.FontAssetName == null ? "tahoma.ttf" : ed.FontAssetName;
            var TypeFace = RenderHelper.TypefaceCache.ContainsKey(CustomFontName) ? RenderHelper.TypefaceCache[CustomFontName] : null;

            if (TypeFace == null)
            {
                TypeFace = Typeface.CreateFromAsset(Forms.Context.Assets, CustomFontName);
                RenderHelper.TypefaceCache[CustomFontName] = TypeFace;
            }
            Control.Typeface = TypeFace;

            Control.TextSize = (float)ed.FontSize;

            if (ed.LineCount > 0)
                Control.SetLines(ed.LineCount);

            // A default Forms color has negative components, so R > -1 means a color was set.
            // Components run from 0 to 1 and are scaled to 0-255, so 0.5 becomes 127. With no
            // color set, the background is white.
            if (Element.BackgroundColor.R > -1)
                Control.SetBackgroundColor(new Android.Graphics.Color((int)(Element.BackgroundColor.R * 255), (int)(Element.BackgroundColor.G * 255), (int)(Element.BackgroundColor.B * 255)));
            else
                Control.SetBackgroundColor(new Android.Graphics.Color(255, 255, 255));
            // This runs after the color is set, so when a border is wanted the drawable replaces
            // the background color.
            if (!ed.IsNoBorder)
                Control.Background = Resources.GetDrawable(Resource.Drawable.editor_background);

            if (ed.TextColor.R > -1)
                Control.SetTextColor(new Android.Graphics.Color((int)(ed.TextColor.R * 255), (int)(ed.TextColor.G * 255), (int)(ed.TextColor.B * 255)));

            Control.Hint = ed.Placeholder;
            if (ed.PlaceholderColor != Xamarin.Forms.Color.Default)
            {
                this.Control.SetHintTextColor(ed.PlaceholderColor.ToAndroid());
            }
            var parent = Control.Parent;
            if (parent != null && parent is EditorRenderer)
            {
                // Records when the user last touched the editor. Handled stays false so the editor
                // still processes the touch itself.
                Control.Touch += (object sender, Android.Views.View.TouchEventArgs args) => {
                    ed.LastClickedTime = DateTime.Now;
                    args.Handled = false;
                };

                EditorRenderer parenView = (EditorRenderer)parent;


                parenView.ViewTreeObserver.GlobalLayout += layoutHandler = (object ssender, EventArgs args)=>
                {
                    try
                    {
                        Android.Graphics.Rect r = new Android.Graphics.Rect();
                        Android.Graphics.Rect m_rect = new Android.Graphics.Rect();
                        if (parenView == null)
                        {
                            return;
                        }
                        if (!parenView.CanResolveLayoutDirection())
                        {
                            return;
                        }
                        parenView.GetWindowVisibleDisplayFrame(r);
                        parenView.GetDrawingRect(m_rect);
                        int screenHeight = parenView.RootView.Height;
                        // The root height minus the visible frame height gives the part of the
                        // window that is covered; for example, a root of 1920 with a visible frame
                        // of 0 to 1100 gives 820.
                        int heightDifference = screenHeight - (r.Bottom - r.Top);
                        if (ed.LastHeightValue != heightDifference)
                        {
                            ed.LastHeightValue = heightDifference;
                            // A changed height is reported only within 3 seconds of the last
                            // touch, or when the covered part drops to 0; repeated layouts with
                            // the same height are skipped. A height above a third of the screen
                            // counts as an open keyboard (820 > 640 for a 1920 root), and in that
                            // case the cursor is moved into view.
                            if ((DateTime.Now - ed.LastClickedTime).TotalSeconds < 3 || heightDifference == 0)
                            {
                                if (heightDifference > screenHeight / 3)
                                    Control.MoveCursorToVisibleOffset();
                                ed.FireKeyboardHeightCounted(heightDifference, screenHeight, heightDifference > screenHeight / 3);
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                };
            }
            // Uses the same measuring as a Height change, run once the native view has been set
            // up.
            if (ed.IsNeedToMeasure)
            {
                Control.Measure(0, 0);
                ed.CountedWidth = Control.MeasuredWidth;
                if (ed.CountedHeightPrev == 0)
                    ed.CountedHeightPrev = Control.MeasuredHeight;
                else
                    ed.CountedHeightPrev = ed.CountedHeight;
                ed.CountedHeight = Control.MeasuredHeight;
            }
        }

        /// <summary>
        /// The keyboard watcher goes with the renderer, so a closed page no longer keeps it or
        /// hears layouts.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && layoutHandler != null)
                ViewTreeObserver.GlobalLayout -= layoutHandler;
            base.Dispose(disposing);
        }

    }
}
