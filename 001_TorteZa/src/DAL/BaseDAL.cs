using Plugin.Toasts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorteZa.DAL
{
    /// <summary>
    /// HTTP layer under every DAL. A request returns the response body, the text "timeout" when
    /// the server can't be reached in time, or null on an HTTP error status.
    /// </summary>
    public static class BaseDAL
    {
        /// <summary>
        /// Start of every DAL UrlBase; the environment variable TORTEZA_SERVER replaces it when set.
        /// </summary>
        const string ServerUrl = "https://app.example";

        /// <summary>
        /// Time-out in seconds used when a caller passes 0.
        /// </summary>
        const int DefaultTimeoutSeconds = 60;

        /// <summary>
        /// Shared by all requests. Its own time-out and cookie store are off: each request brings
        /// its time-out and the stored ticket.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// GET; timeoutSeconds 0 means the default.
        /// </summary>
        public static Task<string> MakeAsyncRequest(string url, int timeoutSeconds)
        {
            return SendAsync(HttpMethod.Get, url, null, timeoutSeconds);
        }

        /// <summary>
        /// POST of data as a url-encoded form. The callers pass flag1 true for login, registration,
        /// the questionnaires and error logs and false for search, and flag2 true only for error
        /// logs; what they selected can't be told from that, so both have no effect.
        /// </summary>
        public static Task<string> MakeAsyncPostRequest(string url, List<KeyValuePair<string, string>> data, bool flag1, int timeoutSeconds = 0, bool flag2 = false)
        {
            return SendAsync(HttpMethod.Post, url, new FormUrlEncodedContent(data), timeoutSeconds);
        }

        /// <summary>
        /// POST of any content, such as a multipart photo upload.
        /// </summary>
        internal static Task<string> MakeAsyncPostRequest(string url, HttpContent content, int timeoutSeconds)
        {
            return SendAsync(HttpMethod.Post, url, content, timeoutSeconds);
        }

        /// <summary>
        /// The cookie that carries the stored login ticket, "ticket=&lt;value&gt;", or null when
        /// signed out.
        /// </summary>
        public static string GetTicketCookieString()
        {
            var ticket = UserDAL.GetLoginTicket();
            return ticket == null ? null : "ticket=" + ticket;
        }

        /// <summary>
        /// Shows the "no connection" toast. The flag's meaning can't be told from the callers
        /// (always false); it has no effect.
        /// </summary>
        public static void NotifyNoConnection(bool flag)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions()
                {
                    Title = "Предупреждение",
                    Description = "Связь отсутствует",
                    IsClickable = false
                });
            });
        }

        private static async Task<string> SendAsync(HttpMethod method, string url, HttpContent content, int timeoutSeconds)
        {
            var server = Environment.GetEnvironmentVariable("TORTEZA_SERVER");
            if (!string.IsNullOrEmpty(server) && url.StartsWith(ServerUrl, StringComparison.Ordinal))
            {
                url = server + url.Substring(ServerUrl.Length);
            }
            // The request is not disposed: that would also close an upload's stream, which the
            // caller still uses for its preview.
            var request = new HttpRequestMessage(method, url) { Content = content };
            // The ticket is read on every request, since login stores it mid-session.
            var cookie = GetTicketCookieString();
            if (cookie != null)
            {
                request.Headers.Add("Cookie", cookie);
            }
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : DefaultTimeoutSeconds)))
            {
                try
                {
                    using (var response = await client.SendAsync(request, cts.Token).ConfigureAwait(false))
                    {
                        return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : null;
                    }
                }
                catch (HttpRequestException)
                {
                    return "timeout";
                }
                catch (OperationCanceledException)
                {
                    return "timeout";
                }
            }
        }
    }
}
