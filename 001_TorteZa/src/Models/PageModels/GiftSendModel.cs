/*
 * Field-only pairing of a UserV1 with a gift id.
 */
namespace TorteZa.Models.PageModels
{
    public class GiftSendModel
    {
        public UserV1 User;

        public int GiftId;
    }
}
