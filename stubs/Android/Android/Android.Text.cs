// Stand-in for Android.Text, Android.Text.Method and Android.Text.Style (Mono.Android): Html turns
// markup into plain text with spans; custom tags go to the caller's tag handler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics.Drawables;
using Android.Views;
using Java.Lang;
using Org.Xml.Sax;

namespace Android.Text
{
	public enum SpanTypes
	{
		MarkMark = 17,
		ExclusiveExclusive = 33
	}

	[Flags]
	public enum InputTypes
	{
		TextFlagNoSuggestions = 524288
	}

	public interface ISpanned : ICharSequence
	{
		Java.Lang.Object[] GetSpans(int start, int end, Class type);
		int GetSpanStart(Java.Lang.Object tag);
		SpanTypes GetSpanFlags(Java.Lang.Object tag);
	}

	public interface ISpannable : ISpanned
	{
		void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
		void RemoveSpan(Java.Lang.Object what);
	}

	public interface IEditable : ISpannable
	{
	}

	/// <summary>
	/// Text with spans over it; what Html.FromHtml returns and hands to tag handlers.
	/// </summary>
	public class SpannableStringBuilder : Java.Lang.Object, IEditable
	{
		readonly StringBuilder text = new StringBuilder();
		readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();

		public SpannableStringBuilder Append(string value)
		{
			text.Append(value);
			return this;
		}

		public int Length() => text.Length;

		public Java.Lang.Object[] GetSpans(int start, int end, Class type)
			=> spans.Where(s => s.Start <= end && s.End >= start && (type == null || type.Type.IsInstanceOfType(s.What))).Select(s => s.What).ToArray();

		public int GetSpanStart(Java.Lang.Object tag) => spans.FindIndex(s => s.What == tag) is var i && i >= 0 ? spans[i].Start : -1;

		public SpanTypes GetSpanFlags(Java.Lang.Object tag) => spans.FirstOrDefault(s => s.What == tag).Flags;

		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			RemoveSpan(what);
			spans.Add((what, start, end, flags));
		}

		public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => s.What == what);

		public override string ToString() => text.ToString();
	}

	public static class Html
	{
		static readonly Regex markup = new Regex(@"<(/?)([A-Za-z][^\s/>]*)([^>]*)>|[^<]+|<", RegexOptions.Compiled);
		static readonly HashSet<string> knownTags = new HashSet<string> {
			"html", "head", "body", "p", "div", "span", "br", "b", "strong", "i", "em", "u", "a", "font", "small", "big", "img", "sub", "sup", "h1", "h2", "h3", "blockquote", "tt"
		};

		/// <summary>
		/// Keeps the text, decodes entities, turns br into a line break and p/div ends into line
		/// breaks; img asks the image getter; any other tag goes to the tag handler. As Android's
		/// parser does, an end tag that closes no open tag is skipped, and tags still open are
		/// closed at the end.
		/// </summary>
		public static ISpanned FromHtml(string source, IImageGetter imageGetter, ITagHandler tagHandler)
		{
			var output = new SpannableStringBuilder();
			var open = new List<string>();
			foreach (Match m in markup.Matches(source ?? ""))
			{
				if (!m.Groups[2].Success)
				{
					output.Append(WebUtility.HtmlDecode(m.Value));
					continue;
				}
				var closing = m.Groups[1].Length > 0;
				var tag = m.Groups[2].Value.ToLowerInvariant();
				if (tag == "br" || closing && (tag == "p" || tag == "div"))
					output.Append("\n");
				else if (tag == "img" && !closing)
				{
					var src = Regex.Match(m.Groups[3].Value, "src\\s*=\\s*[\"']([^\"']*)").Groups[1].Value;
					imageGetter?.GetDrawable(src);
					output.Append("\uFFFC");
				}
				else if (!knownTags.Contains(tag) && (!closing || open.Remove(tag)))
				{
					tagHandler?.HandleTag(!closing, tag, output, null);
					if (m.Groups[3].Value.TrimEnd().EndsWith("/"))
						tagHandler?.HandleTag(false, tag, output, null);
					else if (!closing)
						open.Add(tag);
				}
			}
			for (var i = open.Count - 1; i >= 0; i--)
				tagHandler?.HandleTag(false, open[i], output, null);
			return output;
		}

		public interface IImageGetter
		{
			Drawable GetDrawable(string source);
		}

		public interface ITagHandler
		{
			void HandleTag(bool opening, string tag, IEditable output, IXMLReader xmlReader);
		}
	}

	public static class TextUtils
	{
		public sealed class TruncateAt : Java.Lang.Object
		{
			public static TruncateAt End { get; } = new TruncateAt();
		}
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod
	{
	}

	/// <summary>
	/// Lets taps on the clickable spans of a text view reach them.
	/// </summary>
	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static IMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}

namespace Android.Text.Style
{
	public abstract class ClickableSpan : Java.Lang.Object
	{
		public abstract void OnClick(View widget);
	}
}
