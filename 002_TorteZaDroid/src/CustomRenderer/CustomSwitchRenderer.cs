using Android.Content;
using Android.Graphics.Drawables;
using TorteZa.Localization;

using Android.Graphics.Drawables.Shapes;
using Android.Graphics;
using Android.Text.Method;
using TorteZa.ViewModels.Core;
using Java.Lang;

using TorteZa.ViewModels.CommonPages;
using TorteZa.ViewModels.Profile;
using TorteZa.Controls.GridController;
using TorteZa.ViewModels.AdvancedSearch;
using TorteZa.Views._Shared.RadPicker;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Switch = Xamarin.Forms.Switch;

namespace TorteZa.Droid.CustomRenderer
{
    /// <summary>
    /// Switch renderer that clears the on and off labels so the native switch shows no text.
    /// </summary>
    public class CustomSwitchRenderer : SwitchRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);

            // Runs only on first attach, when a new element exists and no old one is being
            // replaced.
            if (e.OldElement != null || Element == null) return;
            Control.TextOff = "";
            Control.TextOn = "";
        }
    }
}
