/*
 * Builds a chat list entry from raw strings: it parses the id, sorts the last message into a
 * sticker image, HTML or plain text, makes the avatar address absolute or swaps in a placeholder,
 * and shortens the status text. The first constructor sets everything once, and the second
 * supplies defaults for a contact with no message.
 */
using System;
using System.Text.RegularExpressions;

namespace TorteZa.Models.ElraTor
{
    public class Chat
    {
        public Chat(string ContactId, string LastMsgContactAva, string LastMsgText, string ContactName, int ContactAge, bool ContactOnline, string status, int uCount, DateTime lastCorrVisitDate, bool isCorrMan)
        {
            LastCorrVisitDate = lastCorrVisitDate;
            IsCorrMan = isCorrMan;
            // Line breaks become newlines before the tag test below, so a message whose only
            // markup is <br> still counts as plain text.
            LastMsgText = LastMsgText.Replace("<br>", "\n").Replace("<br/>", "\n");
            this.ContactId = int.Parse(ContactId);
            this.ContactOnline = ContactOnline;
            // At most one of Sticker, LastMsgHtml and LastMsgText gets content; each branch sets
            // the other two to empty or null.
            if (LastMsgText.StartsWith("<a href=\"javascript:void(0);\">"))
            {
                // The image address is the text between src=' and the next single quote; a leading
                // slash means it is root-relative, so the portal host is put in front.
                var imgS = LastMsgText.IndexOf("src='") + 5;
                var imgE = LastMsgText.IndexOf("'", imgS);
                var imgUrl = imgE > imgS ? LastMsgText.Substring(imgS, imgE - imgS) : "";
                if (imgUrl.StartsWith("/"))
                    imgUrl = "https://portal.example" + imgUrl;
                Sticker = new Uri(imgUrl);
                LastMsgHtml = "";
                this.LastMsgText = "";
            }
            else if (new Regex("<[^>]+>").IsMatch(LastMsgText))
            {
                LastMsgHtml = LastMsgText;
                this.LastMsgText = "";
                Sticker = null;
            }
            else
            {
                this.LastMsgText = LastMsgText;
                LastMsgHtml = "";
                Sticker = null;
            }
            this.ContactName = ContactName;
            this.ContactAge = ContactAge;
            // The "//" test has to come before the "/" test, because a protocol-relative address
            // also starts with a slash.
            if (string.IsNullOrEmpty(LastMsgContactAva))
                this.LastMsgContactAva = new Uri(Constant.ImagePathNoPhoto(isCorrMan));
            else if (LastMsgContactAva.StartsWith("//"))
                this.LastMsgContactAva = new Uri(Constant.HttpsHttp + LastMsgContactAva);
            else
                this.LastMsgContactAva = new Uri(LastMsgContactAva.StartsWith("/") ? "https://portal.example" + LastMsgContactAva : LastMsgContactAva);

            // The current year followed by a space is removed, then everything from the last colon
            // on, so "a:b:c" becomes "a:b".
            Status = status.Replace(DateTime.Now.Year + " ", "");
            if (Status.Contains(":"))
                Status = Status.Substring(0, Status.LastIndexOf(":"));

            this.UCount = uCount;
        }

        public Chat(string contactId, string contactName, string contactAva, DateTime lastCorrVisitDate, bool isCorrMan)
            : this(contactId, contactAva, "", contactName, 0, false, "", 0, lastCorrVisitDate, isCorrMan)
        {
        }

        public int ContactAge { get; }

        public int ContactId { get; private set; }

        public string ContactName { get; }

        public string ContactNameWithAge
        {
            get
            {
                // Only a negative age gives an empty string; the second constructor's age of 0
                // yields the name followed by ", 0".
                if (ContactAge < 0)
                    return "";
                return ContactName + ", " + ContactAge;
            }
        }

        public bool ContactOnline { get; private set; }

        public bool IsCorrMan { get; set; }

        public DateTime LastCorrVisitDate { get; set; }

        public Uri LastMsgContactAva { get; private set; }

        public string LastMsgHtml { get; private set; }

        public string LastMsgText { get; private set; }

        public string Status { get; }

        public Uri Sticker { get; private set; }

        public int UCount { get; set; }
    }
}
