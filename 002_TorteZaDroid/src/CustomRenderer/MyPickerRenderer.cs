/*
 * Styles the Android picker field that draws MyPicker: a rounded drawable on the renderer view, an
 * opaque background colour from the element, black text, a gray hint, the element's font size,
 * left padding and a minimum height tied to the screen.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using TorteZa.Helpers;
using TorteZa.Views;
using TorteZa.Views._Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


using Graphics = Android.Graphics;

[assembly: ExportRenderer(typeof(MyPicker), typeof(TorteZa.Droid.CustomRenderer.MyPickerRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MyPickerRenderer : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e); // always invoke base first

           
            // do your customizations here           
            if (Control == null) {
                return;
            }

            this.SetBackgroundResource(Resource.Drawable.RoundBlackWhiteBack);
            var myE = (MyPicker)Element;
            // Each colour part is scaled from 0–1 to 0–255 and alpha is dropped.
            Control.SetBackgroundColor(new Android.Graphics.Color((int)(Element.BackgroundColor.R * 255), (int)(Element.BackgroundColor.G * 255), (int)(Element.BackgroundColor.B * 255)));
            // Text is black here whatever TextColor the element has.
            Control.SetTextColor(Android.Graphics.Color.Black);
            Control.TextSize = (float)myE.FontSize;
            Control.SetHintTextColor(Graphics.Color.Gray);
            Control.SetPadding(12, 0, 0, 0);
            // The cast applies before the division, so a screen height of 1920 pixels gives a
            // minimum height of 960, and 1921 also gives 960.
            Control.SetMinHeight((int) AppHelper.ScreenSizePixels.Height / 2);
        }

        void SetPickerTextColor(Xamarin.Forms.Color pobjColor) {
            int iRed = (byte) (pobjColor.R*255);
            int iGreen = (byte) (pobjColor.G * 255);
            int iBlue = (byte)(pobjColor.B * 255);

            Control.Foreground = new PaintDrawable(new Graphics.Color(iRed, iGreen, iBlue));
        }
    }
}
