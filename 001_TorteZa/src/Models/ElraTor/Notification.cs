/*
 * Fills every field of a notification from a JObject by key; the parameterless constructor leaves
 * all of them at defaults for callers to set.
 */
using Newtonsoft.Json.Linq;
using System;
using TorteZa.Helpers;

namespace TorteZa.Models.ElraTor
{
    public class Notification
    {
        public string ID;

        public int OwnerId;
        public int FromId;
        public int FromId2;
        public string Link { get; set; }

        public DateTime CreatedDate;
        public bool IsViewed;

        public string Image1;
        public string Image2;

        public string RemoveKey1;
        public string RemoveKey2;
        public int RemoveKey3;

        public string Description;
        public string BottomDescription;

        /// <summary>
        /// Every key read here must be present, since a missing one yields null and calling
        /// ToString on it throws. The numbers, the date and the flag use TryParse, so bad text
        /// leaves 0, DateTime.MinValue or false instead of failing. The date is parsed with the
        /// current culture.
        /// </summary>
        public Notification(JObject data)
        {
            ID = data["ID"].ToString();

            int.TryParse(data["OwnerId"].ToString(), out OwnerId);
            int.TryParse(data["FromId"].ToString(), out FromId);
            int.TryParse(data["FromId2"].ToString(), out FromId2);

            Link = data["Link"].ToString();

            DateTime.TryParse(data["CreatedDate"].ToString(), out CreatedDate);

            bool.TryParse(data["IsViewed"].ToString(), out IsViewed);

            Image1 = data["Image1"].ToString();
            Image2 = data["Image2"].ToString();

            RemoveKey1 = data["RemoveKey1"].ToString();
            RemoveKey2 = data["RemoveKey2"].ToString();
            int.TryParse(data["RemoveKey3"].ToString(), out RemoveKey3);

            Description = data["Description"].ToString();
            BottomDescription = data["BottomDescription"].ToString();
        }

        public Notification()
        {
        }
    }
}
