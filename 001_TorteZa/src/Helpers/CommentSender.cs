/*
 * Sends photo comments to the server one at a time, in posting order, through a static queue. Send
 * enqueues and starts a 100 ms timer only when the queue was empty. ProcessQueue hands the head to
 * CommentDAL.SendComment, and the reply callback removes it and schedules the next run, so each
 * reply drives the next send. The isWaitingCallback flag, read and set under the lock, keeps one
 * request outstanding. new2old lets Comment give the server's copy the tempid of the locally shown
 * one.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using TorteZa.DAL;
using Xamarin.Forms;

namespace TorteZa.Helpers
{
    public class CommentSender
    {
        private static readonly object lockObject = new object();

        /// <summary>
        /// Maps the server reply's Text plus Date to the local msg plus dt of the same comment;
        /// this class only adds or overwrites entries.
        /// </summary>
        public static Dictionary<string, string> new2old = new Dictionary<string, string>();

        private static readonly Queue<CommentInQueue> queue = new Queue<CommentInQueue>();

        public static void Send(string photoId, string msg, string dt)
        {
            bool isProcessRequired = false;

            lock (lockObject)
            {
                // Only a send into an empty queue starts processing; otherwise the pending
                // callback chain reaches the new item.
                if (queue.Count == 0)
                {
                    isProcessRequired = true;
                }
                queue.Enqueue(new CommentInQueue() { photoId = photoId, msg = msg, dt = dt });
            }

            if (isProcessRequired)
            {
                Device.StartTimer(new TimeSpan(0, 0, 0, 0, 100), () =>
                {
                    return ProcessQueue();
                });
            }
        }

        private static bool isWaitingCallback = false;

        private static bool ProcessQueue()
        {
            lock (lockObject)
            {
                // A request is in flight: returning true keeps this timer firing until the
                // callback clears the flag.
                if (isWaitingCallback)
                {
                    return true;
                }

                // The head stays queued until the server answers, so a timeout resends the same
                // comment.
                CommentInQueue itemToProcess = queue.Peek();
                isWaitingCallback = true;
                CommentDAL.SendComment(SendCommentCallback, itemToProcess.msg, itemToProcess.photoId);
                // False stops this timer; the callback schedules the next run.
                return false;
            }
        }

        private static void SendCommentCallback(string callbackResult)
        {
            lock (lockObject)
            {
                isWaitingCallback = false;

                if (callbackResult == "timeout")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<Plugin.Toasts.IToastNotificator>().Notify(new Plugin.Toasts.NotificationOptions { Title = "Предупреждение", Description = "Связь отсутствует", IsClickable = false });
                    });

                    if (queue.Count > 0)
                    {
                        Device.StartTimer(new TimeSpan(0, 0, 10), () =>
                        {
                            return ProcessQueue();
                        });
                    }

                    return;
                }

                // Any other reply that is not the stored comment (an error text, an error status)
                // is the server's refusal: the head is dropped too, so the comments after it go.
                JObject callbackResultPrepared = null;
                try
                {
                    callbackResultPrepared = JObject.Parse(callbackResult);
                }
                catch (Exception)
                {
                }

                CommentInQueue itemProcessed = queue.Dequeue();
                if (callbackResultPrepared != null)
                {
                    // dt is never sent; it only builds this value. Text "hi" posted at dt "12:00"
                    // and echoed with Date "12:00:05" stores key "hi12:00:05" with value
                    // "hi12:00".
                    new2old[(string)callbackResultPrepared["Text"] + (string)callbackResultPrepared["Date"]] = itemProcessed.msg + itemProcessed.dt;

                    // Listeners subscribed to "CommentWasSent" with the menu view model as sender
                    // receive the parsed reply.
                    MessagingCenter.Send(ViewModels.CommonPages.MenuViewModel2.getMenu(), "CommentWasSent", callbackResultPrepared);
                }


                if (queue.Count > 0)
                {
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 100), () =>
                    {
                        return ProcessQueue();
                    });
                }
            }
        }
    }

    class CommentInQueue
    {
        public string photoId;
        public string msg;
        public string dt;
    }
}
