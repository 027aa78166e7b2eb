using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Forms;
using XLabs.Forms.Controls;
using Android.Webkit;
using Android.Media;
using Android.Content;
using TorteZa.Droid.CustomRenderer;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(TransparentWebViewRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    /// <summary>
    /// HybridWebView renderer. It gives the page a transparent background, a JavaScript bridge
    /// named "Xamarin" and the session ticket cookie.
    /// </summary>
    public class TransparentWebViewRenderer : HybridWebViewRenderer
    {
        /// <summary>
        /// The flag is static, so only the first renderer in the process builds its own
        /// NativeWebView. Later ones keep the control the base class provides.
        /// </summary>
        static bool IsFirstStart = true;
        #region WebViewClient

        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<global::XLabs.Forms.Controls.HybridWebView> e)
        {
            base.OnElementChanged(e);

            // !!! для android 6 - эта фиговина вызывается два раза -  при первом запуске -->  Control != null !!!!
            //   поэтому для первого запуска делаем Control через конструктор NativeWebView(this)
            if (IsFirstStart)
            { // первый запуск
                IsFirstStart = false;
                NativeWebView w = new NativeWebView(this);
                w.Settings.JavaScriptEnabled = true;
                w.SetBackgroundColor(global::Xamarin.Forms.Color.Transparent.ToAndroid());
                w.AddJavascriptInterface(new Xamarin(this), "Xamarin");
                SetNativeControl(w);
            }

            if (Control != null)
            { // второй запуск и последующие!!
                Control.SetInitialScale((int)((AppHelper.Density * 100) * 0.7));
                CheckCookie();

                string ticketString = BaseDAL.GetTicketCookieString();
                // The ticket is set only when one exists. Sync pushes the cookie manager's state
                // to storage.
                if (ticketString != null)
                {
                    var cookieManager = Android.Webkit.CookieManager.Instance;
                    cookieManager.RemoveSessionCookie();
                    cookieManager.SetCookie("http://datingsite.example", ticketString);
                    CookieSyncManager.Instance.Sync();
                }
            }
        }

        private void CheckCookie()
        {
            var cookieManager = Android.Webkit.CookieManager.Instance;
            cookieManager.RemoveSessionCookie();
            cookieManager.GetCookie("http://datingsite.example");
        }

        #endregion

        /// <summary>
        /// The JavaScript bridge the page reaches as "Xamarin". No page the app shows calls a method
        /// on it, so it has none.
        /// </summary>
        class Xamarin : Java.Lang.Object
        {
            public Xamarin(TransparentWebViewRenderer renderer)
            {
            }
        }
    }

}
