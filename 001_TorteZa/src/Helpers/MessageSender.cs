using Newtonsoft.Json.Linq;
using Plugin.Toasts;
using System;
using System.Collections.Generic;
using TorteZa.DAL;
using Xamarin.Forms;

namespace TorteZa.Helpers
{
    /// <summary>
    /// Sends chat messages one at a time in the order queued, and retries after a timeout.
    /// </summary>
    public class MessageSender
    {
        private static readonly object lockObject = new object();

        /// <summary>
        /// Maps a server text+date key to the text+date used locally, so Message can rebuild the
        /// same temp id.
        /// </summary>
        public static Dictionary<string, string> new2old = new Dictionary<string, string>();

        private static readonly Queue<MessageInQueue> queue = new Queue<MessageInQueue>();

        private static DateTime lastProcessTime = DateTime.MinValue;

        public static void Send(int fromId, int toId, string msg, string dt)
        {
            bool isProcessRequired = false;

            lock (lockObject)
            {
                // Only the first item in an empty queue starts processing; later items are picked
                // up in the callback chain.
                if (queue.Count == 0)
                {
                    isProcessRequired = true;
                }
                queue.Enqueue(new MessageInQueue() { fromId = fromId, toId = toId, msg = msg, dt = dt });
            }

            // Also restarts if no processing has run for over 5 seconds; a duplicate timer just
            // returns true while a send is pending.
            if (isProcessRequired || DateTime.Now.Subtract(lastProcessTime).TotalSeconds > 5)
            {
                Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1000), () =>
                {
                    return ProcessQueue();
                });
            }
        }

        private static bool isWaitingCallback = false;

        /// <summary>
        /// Returns true, so the timer fires again, while a send is in flight; otherwise it sends
        /// the head item, if any, and stops the timer.
        /// </summary>
        private static bool ProcessQueue()
        {
            lastProcessTime = DateTime.Now;

            lock (lockObject)
            {
                if (isWaitingCallback)
                {
                    return true;
                }
                // A second timer may find the queue already sent.
                if (queue.Count == 0)
                {
                    return false;
                }

                isWaitingCallback = true;

                // Peek, not Dequeue: the item stays at the head until the server answers, so a
                // timeout retries the same message.
                MessageInQueue itemToProcess = queue.Peek();
                DAL.MailDAL.SendMessage(SendMessageCallback, itemToProcess.fromId, itemToProcess.toId, itemToProcess.msg);

                return false;
            }
        }

        private static void SendMessageCallback(string callbackResult)
        {
            lock (lockObject)
            {
                isWaitingCallback = false;

                // On timeout, shows a warning and retries the same head item after 10 seconds.
                if (callbackResult == "timeout")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions()
                        {
                            Title = "Предупреждение",
                            Description = "Нет соединения",
                            IsClickable = false
                        });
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

                // Any other reply that is not the stored message (an error text, an error status)
                // is the server's refusal: the head is dropped too, so the messages after it go.
                JObject callbackResultPrepared = null;
                try
                {
                    callbackResultPrepared = JObject.Parse(callbackResult);
                }
                catch (Exception)
                {
                }

                // A reply removes the head item; a parsed one is keyed by its Msg plus
                // CreationDateString.
                MessageInQueue itemProcessed = queue.Dequeue();
                if (callbackResultPrepared != null)
                {
                    new2old[(string)callbackResultPrepared["Msg"] + (string)callbackResultPrepared["CreationDateString"]] = itemProcessed.msg + itemProcessed.dt;

                    MessagingCenter.Send(ViewModels.CommonPages.MenuViewModel2.getMenu(), "MessageWasSent", callbackResultPrepared);               
                }

                // The next item is sent 100 ms later, so only one request is ever in flight.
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


    class MessageInQueue
    {
        public int fromId;
        public int toId;
        public string msg;
        public string dt;
    }
}
