using System;
using AuditApp.Android;
using TorteZa.Data;
using TorteZa.Interfaces;
using TorteZa.ViewModels;
using Xamarin.Forms;

[assembly: Dependency(typeof(TorteZa.Droid.Services.ReviewService))]
namespace TorteZa.Droid.Services
{
    /// <summary>
    /// The rate-the-app prompt that MainActivity configures through AndroidInterceptAudit. Each
    /// Review call is a use; once UsesUntilPrompt uses are counted and TimeUntilPrompt has passed
    /// since the first, the prompt is shown on the page shown. "Напомнить позже" asks again after
    /// RemindLaterTimeToWait; the other answers are kept in the local cache for later starts.
    /// </summary>
    public class ReviewService : IReviewService
    {
        const string AnswerKey = "cik-rateprompt";

        static int uses;
        static DateTime promptTime;
        static bool finished;

        public void Review()
        {
            if (uses++ == 0)
                promptTime = DateTime.Now + AndroidInterceptAudit.Instance.TimeUntilPrompt;
            Prompt();
        }

        /// <summary>
        /// Shows the prompt when it is due, or looks again when it will be: the profile page is
        /// built once, so there may be no later Review call.
        /// </summary>
        static void Prompt()
        {
            var audit = AndroidInterceptAudit.Instance;
            if (finished || uses < audit.UsesUntilPrompt || TorteZaDatabase.GetItem(AnswerKey) != null)
                return;
            if (DateTime.Now < promptTime)
            {
                Device.StartTimer(promptTime - DateTime.Now, () => { Prompt(); return false; });
                return;
            }

            // Asked once until answered; a dismissed prompt counts as "remind later".
            finished = true;
            BaseViewModel.Navigation.MyDisplayActionSheet(answer =>
            {
                if (answer == audit.PositiveButtonText)
                {
                    Device.OpenUri(new Uri("market://details?id=torteza.droid"));
                }
                if (answer == audit.PositiveButtonText || answer == audit.DontRemindButtonText || answer == audit.NegativeButtonText)
                {
                    TorteZaDatabase.AddItem(new DBCacheItem(AnswerKey, answer, "dct", 2147483646, false));
                }
                else
                {
                    promptTime = DateTime.Now + audit.RemindLaterTimeToWait;
                    finished = false;
                    Prompt();
                }
            }, audit.PromptTitle, null, null, audit.PositiveButtonText, audit.RemindLaterButtonText, audit.DontRemindButtonText, audit.NegativeButtonText);
        }
    }
}
