/*
 * Three Android views that ignore touch input: each overrides DispatchTouchEvent to return false,
 * so a touch never reaches the view or its children. The parent sees the touch as not handled, so
 * it can fall through to what lies beneath. The web view also turns off its click, long-click and
 * focus flags in every constructor. The image and text views only forward their constructors to
 * the base.
 */
using System; 
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace TorteZa.Droid.CustomRenderer
{
    public class NonClickableWebView : WebView
    {
        public NonClickableWebView(Context context) : base(context)
        {
            Clickable = false;
            LongClickable = false;
            Focusable = false;
            FocusableInTouchMode = false;
        }

        public NonClickableWebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = false;
            LongClickable = false;
            Focusable = false;
            FocusableInTouchMode = false;
        }

        public NonClickableWebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Clickable = false;
            LongClickable = false;
            Focusable = false;
            FocusableInTouchMode = false;
        }

        public NonClickableWebView(Context context, IAttributeSet attrs, int defStyleAttr, bool privateBrowsing) : base(context, attrs, defStyleAttr, privateBrowsing)
        {
            Clickable = false;
            LongClickable = false;
            Focusable = false;
            FocusableInTouchMode = false;
        }

        /// <summary>
        /// This constructor is used when the runtime wraps a Java object that already exists, so
        /// the flags are set here too and such an instance behaves like the others.
        /// </summary>
        protected NonClickableWebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Clickable = false;
            LongClickable = false;
            Focusable = false;
            FocusableInTouchMode = false;
        }

        /// <summary>
        /// Returning false without calling the base means the web view cannot scroll, follow links
        /// or select text by touch, but it still loads and draws its page.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            return false;
        }
    }

    public class NonClickableImageView : ImageView
    {
        public NonClickableImageView(Context context) : base(context)
        {
        }

        public NonClickableImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected NonClickableImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public NonClickableImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public NonClickableImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            return false;
        }

        /// <summary>
        /// Forwards to the base unchanged, so non-touch motion such as mouse hover or scroll-wheel
        /// events still reaches the image; only touch dispatch is cut off.
        /// </summary>
        public override bool DispatchGenericMotionEvent(MotionEvent ev)
        {
            return base.DispatchGenericMotionEvent(ev);
        }
    }

    public class NonClickableTextView : TextView
    {
        public NonClickableTextView(Context context) : base(context)
        {
        }

        public NonClickableTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected NonClickableTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public NonClickableTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public NonClickableTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Works the same way as the image view: touches pass through the label, but its text still
        /// draws and can still change.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            return false;
        }
    }
}
