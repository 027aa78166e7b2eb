/*
 * Gives a Forms view's native container a drawable background, set before the base renderer
 * handles the new element.
 */
using TorteZa.DAL;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TorteZa.Droid.CustomRenderer;
using Android.Content.Res;
using XLabs.Forms.Controls;
using Android.Widget;
using Android.App;
using Android.Webkit;
using Android.Content;
using TorteZa.Views._Shared;
using Android.Graphics;
using Android.Views;

namespace TorteZa.Droid.CustomRenderer
{
    public class MyGridRenderer : VisualElementRenderer<Xamarin.Forms.View>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            SetBackgroundResource(Resource.Drawable.grid000);
            base.OnElementChanged(e);

        }

    }
}
