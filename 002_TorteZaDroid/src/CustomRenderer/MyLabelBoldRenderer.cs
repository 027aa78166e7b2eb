/*
 * Draws the shared MyLabelBold control as a native label with a cached asset font, an optional
 * two-line end ellipsis and an optional underline. For labels that ask for it, it writes the
 * measured natural size back to the element after a property change.
 */
using TorteZa.DAL;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using TorteZa.Droid.CustomRenderer;
using Android.Content.Res;
using TorteZa.Views._Shared;
using System.ComponentModel;
using Android.Text;

[assembly: ExportRenderer(typeof(MyLabelBold), typeof(MyLabelBoldRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MyLabelBoldRenderer : LabelRenderer
    {
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var element = (MyLabelBold)Element;
            // Unlike in the editor, any property change re-measures, not just a Height change.
            // Measure(0, 0) gives the text's unconstrained size.
            if (element.IsNeedToMeasure)
            {
                Control.Measure(0, 0);
                element.CountedWidth = Control.MeasuredWidth;
                element.CountedHeight = Control.MeasuredHeight;
            }
        }



        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);


            var MyCustomLabel = (MyLabelBold)Element;
            var CustomFontName = MyCustomLabel.FontAssetName == null ? "tahoma.ttf" : MyCustomLabel.FontAssetName;

            var TypeFace = RenderHelper.TypefaceCache.ContainsKey(CustomFontName) ? RenderHelper.TypefaceCache[CustomFontName] : null;

            if (TypeFace == null)
            {
                TypeFace = Typeface.CreateFromAsset(Forms.Context.Assets, CustomFontName);
                RenderHelper.TypefaceCache[CustomFontName] = TypeFace;
            }

            Control.Typeface = TypeFace;

            // The label is held at exactly two lines, and text that does not fit is cut with an
            // ellipsis at the end.
            if (MyCustomLabel.IsEllipsizedWithTwoLines)
            {
                this.Control.SetLines(2);
                this.Control.Ellipsize = TextUtils.TruncateAt.End;
            }
            if (MyCustomLabel.IsUnderlined)
            {
                // OR-ing the flag keeps the paint's other flags set.
                this.Control.PaintFlags |= PaintFlags.UnderlineText;
            }

        }



    }
}
