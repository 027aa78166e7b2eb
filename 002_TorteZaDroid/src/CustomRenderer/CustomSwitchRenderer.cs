/*
 * Hides the on and off captions of the Android switch that draws CustomSwitch, so only the thumb
 * and track show.
 */
using Android.Content;
using Android.Graphics.Drawables;

using Android.Graphics;
using Android.Text.Method;
using Java.Lang;

using TorteZa.ViewModels.CommonPages;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Switch = Xamarin.Forms.Switch;

[assembly: ExportRenderer(typeof(TorteZa.Views._Shared.CustomSwitch), typeof(TorteZa.Droid.CustomRenderer.CustomSwitchRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class CustomSwitchRenderer : SwitchRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);

            // The captions are cleared once, on first attach; a renderer moved over from an old
            // element returns here untouched.
            if (e.OldElement != null || Element == null) return;
            Control.TextOff = "";
            Control.TextOn = "";
        }
    }
}
