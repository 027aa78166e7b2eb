/*
 * Draws the shared MyEntry control as a native Android entry. The renderer view gets a drawable
 * background. The native text field gets the element's font from the shared typeface cache, its
 * font size, and background and text colors scaled from 0-1 Forms components to 0-255. It also
 * gets a gray hint and 12 pixels of left padding.
 */
using System.Collections.Generic;
using TorteZa.DAL;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TorteZa.Droid.CustomRenderer;

using Android.Content;
using Android.Graphics;
using TorteZa.Views._Shared;

[assembly: ExportRenderer(typeof(MyEntry), typeof(MyEntryRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MyEntryRenderer : EntryRenderer
    {
        static Dictionary<string, int> Emoticons = new Dictionary<string, int>();
        /// <summary>
        /// Always returns false and leaves the spannable untouched.
        /// </summary>
        public static bool AddSmiles(Android.Text.ISpannable spannable)
        {
            return false;
        }
        /// <summary>
        /// Dictionary.Add throws if the same smile text is added twice.
        /// </summary>
        private static void addPattern(Dictionary<string, int> map, string smile, int resource)
        {
            map.Add(smile, resource);

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // This is set on the renderer's own view, which wraps the native field; the field's
            // color is set separately below.
            SetBackgroundResource(Resource.Drawable.grid000);

            var el = (MyEntry)this.Element;

            var CustomFontName = el.FontAssetName == null ? "tahoma.ttf" : el.FontAssetName;
            var TypeFace = RenderHelper.TypefaceCache.ContainsKey(CustomFontName) ? RenderHelper.TypefaceCache[CustomFontName] : null;

            if (TypeFace == null)
            {
                TypeFace = Typeface.CreateFromAsset(Forms.Context.Assets, CustomFontName);
                RenderHelper.TypefaceCache[CustomFontName] = TypeFace;
            }
            Control.Typeface = TypeFace;

            Control.TextSize = (float)el.FontSize;

            // Цвет фона
            Control.SetBackgroundColor(new Android.Graphics.Color((int)(Element.BackgroundColor.R * 255), (int)(Element.BackgroundColor.G * 255), (int)(Element.BackgroundColor.B * 255)));

            // Цвет текста
            Control.SetTextColor(new Android.Graphics.Color((int)(el.TextColor.R * 255), (int)(el.TextColor.G * 255), (int)(el.TextColor.B * 255)));
            Control.SetHintTextColor(Android.Graphics.Color.Gray);

            Control.SetPadding(12, 0, 0, 0);
        }
    }
}
