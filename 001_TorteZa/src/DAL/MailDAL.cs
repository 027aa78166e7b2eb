using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteZa.DAL
{
    public static class MailDAL
    {
        /// <summary>
        /// Server address of the mail methods
        /// </summary>
        const string UrlBase = "https://app.example/restmail/{0}";

        /// <summary>
        /// Loads messages of one conversation of the signed-in member, oldest first, and marks
        /// them read.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="correspondentId">Id of the other member</param>
        /// <param name="skip">Number of newest messages to skip</param>
        /// <param name="take">Number of messages to return</param>
        public static void GetMessagesAsync(Action<string> callback, int correspondentId, int skip, int take)
        {
            GetMessagesJSON(correspondentId, skip, take).ContinueWith((t) =>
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
        /// Loads the conversation list of the signed-in member, newest conversation first.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="mode">"all", "online" or "unread"</param>
        /// <param name="skip">Number of conversations to skip</param>
        /// <param name="take">Number of conversations to return</param>
        public static void InboxAsync(Action<string> callback, string mode, int skip, int take)
        {
            InboxJSON(mode, skip, take).ContinueWith((t) =>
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
        /// Sends a message; the reply is the stored message object.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="fromId">Sender id (the signed-in member)</param>
        /// <param name="toId">Recipient id</param>
        /// <param name="msg">Message text</param>
        public static void SendMessage(Action<string> callback, int fromId, int toId, string msg)
        {
            SendMessageJSON(fromId, toId, msg).ContinueWith((t) =>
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
        /// Sends a letter to the support service; the reply is a short text for the user.
        /// </summary>
        /// <param name="callback">Callback with the reply</param>
        /// <param name="name">Sender name or e-mail</param>
        /// <param name="userId">Member the letter is about, or the sender</param>
        /// <param name="text">Letter text</param>
        /// <param name="topic">Letter topic</param>
        public static void WriteUsAsync(Action<string> callback, string name, int userId, string text, string topic)
        {
            WriteUsJSON(name, userId, text, topic).ContinueWith((t) =>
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

        private static async Task<string> GetMessagesJSON(int correspondentId, int skip, int take)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "GetMessages?correspondentId=" + correspondentId + "&offset=" + skip + "&count=" + take), 0);
        }

        private static async Task<string> InboxJSON(string mode, int skip, int take)
        {
            return await BaseDAL.MakeAsyncRequest(String.Format(UrlBase, "Inbox?mode=" + Uri.EscapeDataString(mode) + "&offset=" + skip + "&count=" + take), 0);
        }

        private static async Task<string> SendMessageJSON(int fromId, int toId, string msg)
        {
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "SendMessage"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("fromId", fromId.ToString()) },
                { new KeyValuePair<string, string>("toId", toId.ToString()) },
                { new KeyValuePair<string, string>("msg", msg) }
            }, true, 0);
        }

        private static async Task<string> WriteUsJSON(string name, int userId, string text, string topic)
        {
            return await BaseDAL.MakeAsyncPostRequest(String.Format(UrlBase, "WriteUs"), new List<KeyValuePair<string, string>> {
                { new KeyValuePair<string, string>("name", name) },
                { new KeyValuePair<string, string>("userId", userId.ToString()) },
                { new KeyValuePair<string, string>("text", text) },
                { new KeyValuePair<string, string>("topic", topic) }
            }, true, 0);
        }
    }
}
