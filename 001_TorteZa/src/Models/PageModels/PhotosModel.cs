/*
 * Field-only pairing of a UserV1 with the current photo's text.
 */
using TorteZa.Models.ElraTor;

namespace TorteZa.Models.PageModels
{
    public class PhotosModel
    {
        public UserV1 User;
        public string CurrentPhotoText;
    }
}
