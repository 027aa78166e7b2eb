using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteZa.DAL
{
    public static class CommentDAL
    {
        /// <summary>
        /// Server address of the photo comment methods
        /// </summary>
        const string UrlBase = "https://app.example/restcomment/{0}";

        /// <summary>
        /// Deletes a comment; only "timeout" in the reply means it failed.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="commentId">Comment id</param>
        public static void DeleteCommentAsync(Action<string> callback, string commentId)
        {
            DeleteCommentJSON(commentId).ContinueWith((t) =>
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
        /// Loads comments of a photo: skips the skip newest, takes the next take, and returns them
        /// oldest first as a JSON array of {Id, PhotoId, AuthorId, Name, Date, Text}.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="photoId">Photo id</param>
        /// <param name="skip">Number of newest comments to skip</param>
        /// <param name="take">Number of comments to return</param>
        public static void GetCommentsAsync(Action<string> callback, string photoId, int skip, int take)
        {
            GetCommentsJSON(photoId, skip, take).ContinueWith((t) =>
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
        /// Adds a comment of the signed-in member to a photo; the reply is the stored comment
        /// object. Note the text comes before the photo id.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="text">Comment text</param>
        /// <param name="photoId">Photo id</param>
        public static void SendComment(Action<string> callback, string text, string photoId)
        {
            SendCommentJSON(text, photoId).ContinueWith((t) =>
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

        private static async Task<string> DeleteCommentJSON(string commentId)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "DeleteComment?commentId=" + Uri.EscapeDataString(commentId)), 0);
        }

        private static async Task<string> GetCommentsJSON(string photoId, int skip, int take)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetComments?photoId=" + Uri.EscapeDataString(photoId) + "&offset=" + skip + "&count=" + take), 0);
        }

        private static async Task<string> SendCommentJSON(string text, string photoId)
        {
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "SendComment"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("photoId", photoId) },
                { new KeyValuePair<string, string>("text", text) }
            }, true, 0);
        }
    }
}
