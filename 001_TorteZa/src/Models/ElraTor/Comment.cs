/*
 * Turns one comment's raw fields into display properties. Text that starts with the fixed
 * image-link markup is split into MesHtml and MesImage, and MesText is left empty. MesHtml is an
 * img tag with the extracted src, and MesImage is the file name after the last slash. Other text
 * goes to MesText as is. tempid is looked up in CommentSender.new2old so the server's echo of a
 * just-sent comment matches its temporary entry.
 */
using System;
using Xamarin.Forms;
using TorteZa.Helpers;
using TorteZa.DAL;

namespace TorteZa.Models.ElraTor
{
    public class Comment
    {
        public string AuthorName { get; private set; }
        public int AuthorId { get; private set; }

        public bool IsMyComment { get; private set; }
        public string MesText { get; private set; }

        public string MesHtml { get; private set; }
        public string MesImage { get; private set; }

        public string MesDateTime { get; private set; }
        public string tempid { get; }
        public string id
        {
            get;
            private set;
        }

        public string CommentId
        {
            get;
            private set;
        }

        public Comment(string id, string AuthorName, int AuthorId, bool canDel, string MesDateTime, string mesText, string CommentId)
        {
            this.CommentId = CommentId;
            this.tempid = CommentSender.new2old.ContainsKey(mesText + MesDateTime) ? "temp" + CommentSender.new2old[mesText + MesDateTime] : "temp" + mesText + MesDateTime;
            // An empty id takes tempid, so a comment not yet saved still has a key.
            this.id = id.Length > 0 ? id : tempid;
            this.AuthorName = AuthorName;
            this.MesDateTime = MesDateTime;

            if (mesText.StartsWith("<a href=\"javascript:void(0);\"><img"))
            {
                // Adding 5 skips past src=' itself; with no closing quote, src becomes empty.
                int st = mesText.IndexOf("src='") + 5;
                int end = mesText.IndexOf("'", st);
                string src = end > st ? mesText.Substring(st, end - st) : "";

                MesImage = src.Substring(src.LastIndexOf("/") + 1);
                MesHtml = "<img src='" + src + "'/>";

                MesText = "";
            }
            else
            {
                MesText = mesText;
                MesHtml = "";
                MesImage = null;
            }

            this.IsMyComment = canDel;
            this.AuthorId = AuthorId;
        }
    }
}
