/*
 * Styles the native text box inside the Syncfusion autocomplete that draws MyAutocomplete, copying
 * font size, background and text colour from the Forms element and adding left padding. Only
 * OnElementChanged is overridden here, so later property changes do not restyle the box through
 * this code.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Content.Res;

using TorteZa.ViewModels;
using TorteZa.Views;
using TorteZa.Views._Shared;
using Color = Android.Graphics.Color;
using Point = Xamarin.Forms.Point;
using Stream = System.IO.Stream;
using TextView = Android.Widget.TextView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TorteZa.Droid.Helpers;
using Char = Java.Lang.Character;

using Syncfusion.SfAutoComplete.XForms.Droid;
using Syncfusion.SfAutoComplete.XForms;

[assembly: ExportRenderer(typeof(MyAutocomplete), typeof(TorteZa.Droid.CustomRenderer.MyAutocompleteRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MyAutocompleteRenderer : SfAutoCompleteRenderer
    {

        protected override void OnElementChanged(ElementChangedEventArgs<SfAutoComplete> e)
        {
            base.OnElementChanged(e); // always invoke base first

            // do your customizations here           
            if (Control == null)
            {
                // With no native control there is nothing to style, and the cast below also needs
                // a live element.
                return;
            }

            var myE = (MyAutocomplete)Element;
            // The int cast drops any fraction, so a FontSize of 14.5 gives 14; Android reads this
            // value in scaled pixels.
            this.Control.AutoEditText.TextSize = (int)myE.FontSize;
            // Only the left padding is set, in raw pixels, and the other three sides become zero.
            Control.AutoEditText.SetPadding(24, 0, 0, 0);
            // Colour parts are scaled from 0–1 to 0–255 and alpha is dropped, so the background is
            // opaque. An unset colour (R of -1) gives white, as in the editor.
            if (Element.BackgroundColor.R > -1)
                Control.AutoEditText.SetBackgroundColor(new Android.Graphics.Color((int)(Element.BackgroundColor.R * 255), (int)(Element.BackgroundColor.G * 255), (int)(Element.BackgroundColor.B * 255)));
            else
                Control.AutoEditText.SetBackgroundColor(new Android.Graphics.Color(255, 255, 255));
            // The text colour has no unset branch, and its alpha is dropped like the background's.
            Control.AutoEditText.SetTextColor(new Android.Graphics.Color((int)(myE.TextColor.R * 255), (int)(myE.TextColor.G * 255), (int)(myE.TextColor.B * 255)));
            
        }
        private static int lastKeyboardHeight = 0;
    }
}
