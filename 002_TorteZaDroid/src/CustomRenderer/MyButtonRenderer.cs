/*
 * Renders MyButton with one shared native click listener and keeps the native text in step with
 * the Forms element. Text, centring and layout are reapplied when the element is attached,
 * whenever a child's drawable state changes, and after each click. The listener finds the renderer
 * through the clicked view's Tag, raises the element's click and refreshes the text. When the Tag
 * holds no renderer, the click does nothing.
 */
using System;
using Xamarin.Forms.Platform.Android;
using Com.Telerik.Widget.List;
using Android.Views;
using TorteZa.Droid.CustomRenderer;
using TorteZa.Views._Shared;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MyButton), typeof(MyButtonRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class MyButtonRenderer : ButtonRenderer
    {

        public override void ChildDrawableStateChanged(View child)
        {
            base.ChildDrawableStateChanged(child);
            ForceUpdateText();
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetOnClickListener(ButtonClickListener.Instance.Value);

                ForceUpdateText();
            }
        }

        private void ForceUpdateText()
        {
            Control.Text = Element.Text;
            Control.Gravity = GravityFlags.Center;
            Control.ForceLayout();
        }

        private void HandleClick(object sender, EventArgs e)
        { 
            ForceUpdateText();
        }



        /// <summary>
        /// A single lazily created instance serves all buttons, so per-button state has to come
        /// from the view's Tag.
        /// </summary>
        private class ButtonClickListener : Java.Lang.Object, View.IOnClickListener
      {
            public void OnClick(View v)
            {
                MyButtonRenderer ctrl = v.Tag as MyButtonRenderer;
                if (ctrl != null)
                {
                    ((MyButton)ctrl.Element).SendClicked();
                    ctrl.ForceUpdateText();
                }
            }

            public static readonly System.Lazy<ButtonClickListener> Instance = new System.Lazy<ButtonClickListener>(() => { return new ButtonClickListener(); });
        }


    }
}
