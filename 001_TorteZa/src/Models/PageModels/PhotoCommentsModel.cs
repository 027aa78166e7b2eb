/*
 * Field-only bundle of a photo, its owner UserV1, and the correspondent's id, avatar Uri and
 * correspondentPres.
 */
using System;
using TorteZa.Models.ElraTor;

namespace TorteZa.Models.PageModels
{
    public class PhotoCommentsModel
    {
        public UserV1 userPhotoOwner;

        public Photo photo;

        public int correspondentId;
        public Uri correspondentAva;
        public string correspondentPres;
    }
}
