using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace TorteZa.DAL
{
    public static class PhotoDAL
    {
        /// <summary>
        /// Server address of the photo methods
        /// </summary>
        const string UrlBase = "https://app.example/restphoto/{0}";

        /// <summary>
        /// Deletes a photo of the signed-in member; the reply is a text for the user.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="photoId">Photo id</param>
        public static void DeletePhotoAsync(Action<string> callback, string photoId)
        {
            DeletePhotoJSON(photoId).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Loads the photos of a member: a JSON array of {id, FullSizeUrl, commentCount}.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="userId">Member id</param>
        public static void GetUserPhotosAsync(Action<string> callback, int userId)
        {
            GetUserPhotosJSON(userId).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Makes a photo of the signed-in member the main one; the reply is a text for the user.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="photoId">Photo id</param>
        public static void MakeMainPhotoAsync(Action<string> callback, string photoId)
        {
            MakeMainPhotoJSON(photoId).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Rates a photo for free; the reply is a text for the user.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="photoId">Photo id</param>
        /// <param name="rate">Rating, 1 to 5</param>
        public static void PhotoRateAsync(Action<string> callback, string photoId, int rate)
        {
            PhotoRateJSON(photoId, rate).ContinueWith((t) =>
            {
                try
                {
                    if (callback != null)
                    {
                        callback(t.Result);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Uploads a photo for the signed-in member and returns the reply, a JSON object whose "ID"
        /// is the new photo's id. Blocks until the server answers.
        /// </summary>
        /// <param name="data">JPEG image data</param>
        public static string UploadPhoto(Stream data)
        {
            // Task.Run keeps the request off the caller's (UI) context, so waiting cannot deadlock.
            return Task.Run(() => UploadPhotoJSON(data)).Result;
        }

        private static async Task<string> DeletePhotoJSON(string photoId)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "DeletePhoto?photoId=" + Uri.EscapeDataString(photoId)), 0);
        }

        private static async Task<string> GetUserPhotosJSON(int userId)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetUserPhotos?userId=" + userId), 0);
        }

        private static async Task<string> MakeMainPhotoJSON(string photoId)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "MakeMainPhoto?photoId=" + Uri.EscapeDataString(photoId)), 0);
        }

        private static async Task<string> PhotoRateJSON(string photoId, int rate)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "PhotoRate?photoId=" + Uri.EscapeDataString(photoId) + "&rate=" + rate), 0);
        }

        /// <summary>
        /// Sends the image as the multipart part "file".
        /// </summary>
        private static async Task<string> UploadPhotoJSON(Stream data)
        {
            // The same stream feeds the caller's preview, which may already have read it.
            if (data.CanSeek)
            {
                data.Seek(0, SeekOrigin.Begin);
            }
            var file = new StreamContent(data);
            file.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            var content = new MultipartFormDataContent();
            content.Add(file, "file", "photo.jpg");
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "UploadPhoto"), content, 0);
        }
    }
}
