/*
 * Supplies the images for img tags when chat HTML is turned into styled text: each source is
 * mapped to an embedded smiley resource, decoded at reduced colour depth, and sized by screen
 * density.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Java.Lang;


namespace TorteZa.Droid.Helpers
{
    public class ChatImageGetter : Java.Lang.Object, Android.Text.Html.IImageGetter
    {
        public Android.Graphics.Drawables.Drawable GetDrawable(string source)
        {
            Drawable smileDrawable = null;
            Android.Graphics.BitmapFactory.Options options;
            try {
                options = new Android.Graphics.BitmapFactory.Options();
                options.InJustDecodeBounds = false;
                options.InPreferredConfig = Android.Graphics.Bitmap.Config.Argb4444;
                options.InPurgeable = true;
                options.InInputShareable = true;

                // Keeps the text after the last slash and swaps .gif for .png, so
                // "smiles/wink.gif" loads the resource "TorteZa.Images.smiles.wink.png"; with no
                // slash the whole source is used.
                string fileName = source.Substring(source.LastIndexOf("/") + 1).Replace(".gif",".png");
                smileDrawable = new BitmapDrawable(Android.Graphics.BitmapFactory.DecodeStream(CustomRenderer.RenderHelper.GetEmbeddedResourceStream("TorteZa.Images.smiles." + fileName), null, options));
            }
            catch (System.Exception) {
                // Any failure in building the image returns null.
                return null;
            }
            // Bounds are the decoded pixel size times AppHelper.Density, so a 20-pixel image at
            // density 2 is drawn 40 pixels wide.
            smileDrawable.SetBounds(0, 0, (int)(options.OutWidth * AppHelper.Density), (int)(options.OutHeight * AppHelper.Density));

            return smileDrawable;
        }

    }
}
