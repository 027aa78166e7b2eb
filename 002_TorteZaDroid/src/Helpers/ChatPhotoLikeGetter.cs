using System;
using Android.Graphics.Drawables;
using TorteZa.Droid.CustomRenderer;

namespace TorteZa.Droid.Helpers
{
    /// <summary>
    /// Image getter for the liked photo in a "liked your photo" message. The photo is drawn from the
    /// photos RenderHelper has already loaded, a third of the screen wide; one not loaded yet is not
    /// drawn.
    /// </summary>
    public class ChatPhotoLikeGetter : Java.Lang.Object, Android.Text.Html.IImageGetter
    {
        public Drawable GetDrawable(string source)
        {
            // Protocol-relative addresses get https, as in RenderHelper.assignImage.
            if (!Uri.TryCreate(source.StartsWith("//") ? Constant.HttpsHttp + source : source, UriKind.Absolute, out var uri)
                || !RenderHelper.CachedBitmapsDictionary.TryGetValue(uri.AbsoluteUri, out var cached))
                return null;

            var photoDrawable = new BitmapDrawable(cached.Image);
            int width = (int)(AppHelper.ScreenSizePixels.Width / 3);
            photoDrawable.SetBounds(0, 0, width, width * cached.Image.Height / cached.Image.Width);
            return photoDrawable;
        }
    }
}
