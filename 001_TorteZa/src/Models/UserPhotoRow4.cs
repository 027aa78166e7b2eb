/*
 * Holds up to four image address strings and builds a new Uri from each on every read; only the
 * fourth returns null when its string is null.
 */
using System;

namespace TorteZa.Models
{
    public class UserPhotoRow4
    {
        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public string Image3 { get; set; }
        public string Image4 { get; set; }

        public Uri Uri1 { get { return new Uri(Image1); } }

        public Uri Uri2 { get { return new Uri(Image2); } }

        public Uri Uri3 { get { return new Uri(Image3); } }

        public Uri Uri4 { get { if (Image4 != null) return new Uri(Image4); else return null; } }
    }
}
