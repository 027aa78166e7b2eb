/*
 * Turns custom chat tags into clickable spans while Android's Html parser builds the text. Each
 * opening tag leaves a zero-width marker span at the current end; the matching closing tag finds
 * the latest marker of the same span class, removes it, and sets the span built for the closing
 * tag over the text in between. BackPageType and BackPageParam are set by the caller and passed
 * into the spans.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Org.Xml.Sax;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Console = System.Console;
using TorteZa.Droid.Helpers;
using TorteZa.Helpers;
using TorteZa.Models;
using TorteZa.ViewModels.CommonPages;

namespace TorteZa.Droid.Helpers
{
    public class ChatTagHandler : Java.Lang.Object, Html.ITagHandler
    {
        public Type BackPageType;
        public object BackPageParam;
        private void processSpan(bool opening, IEditable output, Java.Lang.Object span)
        {
            int len = output.Length();
            if (opening)
            {
                output.SetSpan(span, len, len, SpanTypes.MarkMark);
            }
            else
            {
                Java.Lang.Object[] spans = output.GetSpans(0, len, span.Class);

                int where = len;
                if (spans.Length != 0)
                {
                    // Searching from the end finds the most recent marker, so nested tags of one
                    // kind pair with their own openings.
                    for (int i = spans.Length - 1; i >= 0; i--)
                    {
                        if (output.GetSpanFlags(spans[i] ) == SpanTypes.MarkMark)
                        {
                            where = output.GetSpanStart(spans[i]);
                            output.RemoveSpan(spans[i]);
                            break;
                        }
                    }
                }
                // A closing tag with no marker leaves the text without a span.
                if (where != len)
                {
                    // ExclusiveExclusive keeps text added later at either edge outside the span.
                    output.SetSpan(span, where, len, SpanTypes.ExclusiveExclusive);
                }
            }
        }

        public void HandleTag(bool opening, string tag, IEditable output, IXMLReader xmlReader)
        {
            Java.Lang.Object span = null;
            if (tag.StartsWith("ua"))
            {
                // Substring(3) drops the first three characters, so a tag like "ua_42" passes
                // "42", which PersonSpan parses as a number on both the opening and the closing
                // tag.
                span = new PersonSpan(tag.Substring(3), this.BackPageType );
            }
            if (tag.StartsWith("pca"))
            {
                // For "pca" tags the id starts after four characters; a span is built for the
                // opening and the closing tag, but only the closing one stays in the text.
                string photoId = tag.Substring(4);
                span = new PhotoCommentsSpan(ImageHelper.GetImageUri690(photoId), photoId, this.BackPageType, this.BackPageParam );
            }

            if (span != null)
            {
                processSpan(opening, output, span);
            }
        }
    }
}
