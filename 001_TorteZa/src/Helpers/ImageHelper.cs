/*
 * Builds image URLs from a photo id in three sizes that differ only in the size path segment. An
 * id that is null, empty or under 20 characters gives null. An id starting with "/" is taken as a
 * path on the main site host. Any other id is split into three two-character directories, so an id
 * beginning abcdef maps to ab/cd/ef/ followed by the whole id and .jpg on the static host.
 */
namespace TorteZa.Helpers
{
    public static class ImageHelper
    {
        public static string GetImageUri160(string id)
        {
            if (string.IsNullOrEmpty(id) || id.Length < 20)
            {
                return null;
            }
            if(id.StartsWith("/"))
            {
                return string.Format("https://www.datingsite.example{0}", id);
            }
            else
            {
                return string.Format("https://static.datingsite.example/160x222xC/{0}/{1}/{2}/{3}.jpg", id.Substring(0, 2), id.Substring(2, 2), id.Substring(4, 2), id);
            }            
        }

        public static string GetImageUri690(string id)
        {
            if (string.IsNullOrEmpty(id) || id.Length < 20)
            {
                return null;
            }
            if (id.StartsWith("/"))
            {
                return string.Format("https://www.datingsite.example{0}", id);
            }
            else
            {
                return string.Format("https://static.datingsite.example/690x590xR/{0}/{1}/{2}/{3}.jpg", id.Substring(0, 2), id.Substring(2, 2), id.Substring(4, 2), id);
            }
        }

        public static string GetImageUri85(string id)
        {
            if (string.IsNullOrEmpty(id) || id.Length < 20)
            {
                return null;
            }
            if (id.StartsWith("/"))
            {
                return string.Format("https://www.datingsite.example{0}", id);
            }
            else
            {
                // Here the size segment comes from Constant.ImageSizeStandart rather than a fixed
                // string.
                return string.Format("https://static.datingsite.example/{4}/{0}/{1}/{2}/{3}.jpg", id.Substring(0, 2), id.Substring(2, 2), id.Substring(4, 2), id, Constant.ImageSizeStandart);
            }
        }

    }
}
