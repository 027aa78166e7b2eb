using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteZa.DAL
{
    public static class PaymentDAL
    {
        /// <summary>
        /// Server address of the paid services
        /// </summary>
        const string UrlBase = "https://app.example/restpayment/{0}";

        /// <summary>
        /// Sends a paid gift; the reply is a result text for the user.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="toUserId">Recipient id</param>
        /// <param name="text">Gift message</param>
        /// <param name="giftId">Gift id</param>
        /// <param name="isAnonym">Hide the sender</param>
        /// <param name="isShowAll">Visible to everyone</param>
        /// <param name="isPayByLove">Pay with лав (Cash); otherwise with MP</param>
        /// <param name="code">Service code, which sets the price</param>
        public static void GiftAsync(Action<string> callback, int toUserId, string text, int giftId, bool isAnonym, bool isShowAll, bool isPayByLove, string code)
        {
            GiftJSON(toUserId, text, giftId, isAnonym, isShowAll, isPayByLove, code).ContinueWith((t) =>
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
        /// Puts the signed-in member into the active search; the reply is a result text.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="isPayByLove">Pay with лав (Cash); otherwise with MP</param>
        /// <param name="code">Service code, which sets the price</param>
        /// <param name="isAllRegions">Shown in all regions</param>
        public static void InActiveSearchAsync(Action<string> callback, bool isPayByLove, string code, bool isAllRegions)
        {
            InActiveSearchJSON(isPayByLove, code, isAllRegions).ContinueWith((t) =>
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
        /// Buys a rating for a photo; the reply is a result text.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="isPayByLove">Pay with лав (Cash); otherwise with MP</param>
        /// <param name="code">Service code, which sets the price</param>
        /// <param name="photoId">Photo id</param>
        public static void PhotoRateAsync(Action<string> callback, bool isPayByLove, string code, string photoId)
        {
            PhotoRateJSON(isPayByLove, code, photoId).ContinueWith((t) =>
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

        private static async Task<string> GiftJSON(int toUserId, string text, int giftId, bool isAnonym, bool isShowAll, bool isPayByLove, string code)
        {
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "Gift"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("toUserId", toUserId.ToString()) },
                { new KeyValuePair<string, string>("text", text) },
                { new KeyValuePair<string, string>("giftId", giftId.ToString()) },
                { new KeyValuePair<string, string>("isAnonym", isAnonym ? "true" : "false") },
                { new KeyValuePair<string, string>("isShowAll", isShowAll ? "true" : "false") },
                { new KeyValuePair<string, string>("isPayByLove", isPayByLove ? "true" : "false") },
                { new KeyValuePair<string, string>("code", code) }
            }, true, 0);
        }

        private static async Task<string> InActiveSearchJSON(bool isPayByLove, string code, bool isAllRegions)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "InActiveSearch?isPayByLove=" + isPayByLove + "&code=" + Uri.EscapeDataString(code) + "&isAllRegions=" + isAllRegions), 0);
        }

        private static async Task<string> PhotoRateJSON(bool isPayByLove, string code, string photoId)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "PhotoRate?isPayByLove=" + isPayByLove + "&code=" + Uri.EscapeDataString(code) + "&photoId=" + Uri.EscapeDataString(photoId)), 0);
        }
    }
}
