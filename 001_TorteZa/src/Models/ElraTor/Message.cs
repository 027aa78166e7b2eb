/*
 * Turns one chat message's raw fields into display properties, with the same image-link split as
 * Comment. MesHtml holds an img tag, MesImage holds the file name, and MesText is cleared. The
 * string MesDateTime parameter only feeds the tempid key looked up in MessageSender.new2old, while
 * the MesDateTime property comes from creationDate. Callers can still set IsNewDate and MesText
 * after construction.
 */
using System;
using Xamarin.Forms;

namespace TorteZa.Models.ElraTor
{
    public class Message
    {
        public string AuthorName { get; private set; }
        public bool IsNewDate { get; set; }
        public bool IsMyMessage { get; private set; }
        public string MesText { get; set; }

        public string MesHtml { get; private set; }
        public string MesImage { get; private set; }

        public bool IsRead { get; private set; }
        public string MesDateTimeString { get; private set; }

        public DateTime MesDateTime { get; private set; }

        public string tempid { get; }

        public string id
        {
            get;
            private set;
        }

        public Message(string id, string AuthorName, string MesDateTime, string mesText, bool IsMyMessage, bool IsRead, DateTime creationDate)
        {
            // A server echo with text "hi" and date "12:05", stored against local "hi" and
            // "12:00", gets tempid "temphi12:00", matching the local copy.
            tempid = Helpers.MessageSender.new2old.ContainsKey(mesText + MesDateTime) ? "temp" + Helpers.MessageSender.new2old[mesText + MesDateTime] : "temp" + mesText + MesDateTime;
            this.id = id.Length > 0 ? id : tempid;
            this.AuthorName = AuthorName;
            this.MesDateTime = creationDate;

            if (mesText.StartsWith("<a href=\"javascript:void(0);\"><img"))
            {
                int st = mesText.IndexOf("src='") + 5;
                int end = mesText.IndexOf("'", st);
                string src = end > st ? mesText.Substring(st, end - st) : "";

                MesImage = src.Substring(src.LastIndexOf("/")+1);
                MesHtml = "<img src='" + src + "'/>";

                MesText = "";
            }
            else
            {
                MesText = mesText;
                MesHtml = "";
                MesImage = null;
            }

            this.IsMyMessage = IsMyMessage;

            this.IsRead = IsRead;
        }
    }
}
