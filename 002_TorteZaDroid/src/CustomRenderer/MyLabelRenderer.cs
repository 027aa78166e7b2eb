/*
 * Sets a font from the app's assets on MyLabel's Android text view and applies the label's
 * optional two-line ellipsis, underline and self-measurement. Typefaces are kept in
 * RenderHelper.TypefaceCache by asset name, so a font file is read from assets only on its first
 * use and then reused.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using TorteZa.Helpers;
using TorteZa.Views._Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PaintFlags = Android.Graphics.PaintFlags;
using Typeface = Android.Graphics.Typeface;

[assembly: ExportRenderer(typeof(MyLabel), typeof(TorteZa.Droid.CustomRenderer.MyLabelRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MyLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e); // always invoke base first

            var myLabel = (MyLabel)Element;

            // A label without FontAssetName falls back to the tahoma.ttf asset.
            string fontName = myLabel.FontAssetName ?? "tahoma.ttf";
            
            var font = RenderHelper.TypefaceCache.ContainsKey(fontName) ? RenderHelper.TypefaceCache[fontName] : null;
            if (font == null)
            {
                font = Android.Graphics.Typeface.CreateFromAsset(Forms.Context.Assets, fontName);
                RenderHelper.TypefaceCache[fontName] = font;
            }
            Control.Typeface = font;

            if (myLabel.IsEllipsizedWithTwoLines) {
                Control.SetLines(2);
                Control.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
            }

            if (myLabel.IsUnderlined) {
                // OR-ing keeps the paint flags already set while adding the underline.
                Control.PaintFlags = Control.PaintFlags | PaintFlags.UnderlineText;
            }

            if (myLabel.IsNeedToMeasure) {
                // Zero specs mean unspecified size, so the view reports its natural width and
                // height in pixels, which are written back to the element.
                Control.Measure(0, 0);
                myLabel.CountedWidth = Control.MeasuredWidth;
                myLabel.CountedHeight = Control.MeasuredHeight;
            }
        }
    }
}
