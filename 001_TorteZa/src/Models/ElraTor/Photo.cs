/*
 * Photo record whose Src wraps Url in a new UriImageSource on every read, for binding to
 * Xamarin.Forms images.
 */
using System;
using Xamarin.Forms;

namespace TorteZa.Models.ElraTor
{
    public class Photo
    {
        public ImageSource Src
        {
            get
            {
                return new UriImageSource { Uri = this.Url };
            }
        }

        public string CommentCount;
        public string Id;
        public Uri Url;
        public string Path;
    }
}
