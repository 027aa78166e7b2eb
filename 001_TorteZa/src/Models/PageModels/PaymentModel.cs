/*
 * Field-only payment parameters. photoId and text start empty, isShowAll starts true, and the
 * others take their type defaults.
 */
namespace TorteZa.Models.PageModels
{
    public class PaymentModel
    {        
        public string photoId = "";

        public int fromUserMP;
        public int fromUserCash;

        public int toUserId;
        public int giftId;
        public bool isAnonym;
        public string text = "";

        public bool isShowAll = true;
        public bool isAllRegions;

        public string code;
    }
}
