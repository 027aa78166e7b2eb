// Stand-in for Android.Webkit (Mono.Android): a web view that loads nothing and a cookie store
// kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
	}

	public class WebView : ViewGroup
	{
		public WebView(Context context) : base(context)
		{
		}

		public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public WebView(Context context, IAttributeSet attrs, int defStyleAttr, bool privateBrowsing) : base(context, attrs, defStyleAttr)
		{
		}

		protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();

		/// <summary>
		/// The objects added for page scripts, by the name scripts call them.
		/// </summary>
		public IDictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();

		public int InitialScale { get; private set; }

		public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => JavascriptInterfaces[interfaceName] = obj;

		public void SetInitialScale(int scaleInPercent) => InitialScale = scaleInPercent;
	}

	/// <summary>
	/// Cookies by URL, kept for the life of the process.
	/// </summary>
	public class CookieManager : Java.Lang.Object
	{
		readonly Dictionary<string, Dictionary<string, (string Value, bool Session)>> cookies = new Dictionary<string, Dictionary<string, (string, bool)>>();

		public static CookieManager Instance { get; } = new CookieManager();

		/// <summary>
		/// Sets one "name=value[; attributes]" cookie; one without expires or max-age lasts the session.
		/// </summary>
		public void SetCookie(string url, string value)
		{
			var parts = value.Split(';');
			var pair = parts[0].Split('=', 2);
			var session = !parts.Skip(1).Any(p => p.Trim().StartsWith("expires", StringComparison.OrdinalIgnoreCase) || p.Trim().StartsWith("max-age", StringComparison.OrdinalIgnoreCase));
			lock (cookies)
			{
				if (!cookies.TryGetValue(url, out var byName))
					cookies[url] = byName = new Dictionary<string, (string, bool)>();
				byName[pair[0].Trim()] = (pair.Length > 1 ? pair[1].Trim() : "", session);
			}
		}

		/// <summary>
		/// "name=value; name2=value2" for the URL, or null when it has none.
		/// </summary>
		public string GetCookie(string url)
		{
			lock (cookies)
				return cookies.TryGetValue(url, out var byName) && byName.Count > 0 ? string.Join("; ", byName.Select(c => c.Key + "=" + c.Value.Value)) : null;
		}

		public void RemoveSessionCookie()
		{
			lock (cookies)
				foreach (var byName in cookies.Values)
					foreach (var name in byName.Where(c => c.Value.Session).Select(c => c.Key).ToList())
						byName.Remove(name);
		}
	}

	public class CookieSyncManager : Java.Lang.Object
	{
		public static CookieSyncManager Instance { get; } = new CookieSyncManager();

		/// <summary>
		/// Nothing to write: the cookies live in memory only.
		/// </summary>
		public void Sync()
		{
		}
	}
}
