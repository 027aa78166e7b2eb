/*
 * Restyles the Android date field that draws MyDatePicker: a rounded drawable on the renderer
 * view, an opaque colour from the element on the inner control, the element's font size, no typing
 * suggestions and fixed padding. Styling happens only when an element is attached; property
 * changes just pass through to the base renderer.
 */
using System;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Content.Res;

using TorteZa.Droid.CustomRenderer;
using TorteZa.Helpers;
using TorteZa.Models;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels;
using TorteZa.ViewModels.ChatPages;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views;
using TorteZa.Views._Shared;
using Color = Android.Graphics.Color;
using Point = Xamarin.Forms.Point;
using RelativeLayout = Android.Widget.RelativeLayout;
using Stream = System.IO.Stream;
using TextView = Android.Widget.TextView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using KeyEventArgs = Android.Views.KeyEventArgs;
using ListView = Xamarin.Forms.ListView;
using View = Xamarin.Forms.View;
using ViewGroup = Android.Views.ViewGroup;
using static Java.Lang.System;
using System.ComponentModel;
using TorteZa.Droid.Helpers;
using Char = Java.Lang.Character;
using AlertDialog = Android.App.AlertDialog;

using SearchView = Android.Support.V7.Widget.SearchView;

using DateTime = System.DateTime;
using Android.Text.Method;

[assembly: ExportRenderer(typeof(MyDatePicker), typeof(MyDatePickerRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MyDatePickerRenderer : DatePickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e); // always invoke base first

            // do your customizations here           
            if (Control == null) {
                // Returns before styling when the base renderer made no control.
                return;
            }

            // The drawable goes on the renderer's own view, while the colour below goes on the
            // inner control, so the two backgrounds sit on different views.
            this.SetBackgroundResource(Resource.Drawable.RoundBlackWhiteBack);
            var myE = (MyDatePicker) Element;
            // Each part is scaled from 0–1 to 0–255 and alpha is dropped, so an R of 0.5 becomes
            // (int)127.5 = 127.
            Control.SetBackgroundColor(new Android.Graphics.Color((int) (Element.BackgroundColor.R * 255), (int) (Element.BackgroundColor.G * 255), (int) (Element.BackgroundColor.B * 255)));
            Control.TextSize = myE.FontSize;
            // Only the no-suggestions flag is assigned, replacing the field's previous input type
            // as a whole.
            Control.InputType = InputTypes.TextFlagNoSuggestions;

            // Padding is in raw pixels: 12 on the left, 20 above and below, none on the right.
            Control.SetPadding(12, 20, 0, 20);

        }
        private static int lastKeyboardHeight = 0;
        

        /// <summary>
        /// Only forwards to the base renderer; a property change does not restyle the field.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e); // always invoke base first

            if (Control == null) {
                return;
            }
        }
    }
}
