// Stand-in for AuditApp's Android half (AuditApp.Android): the settings of the rate-the-app
// prompt. The stand-in shows no prompt.
using System;

namespace AuditApp.Android
{
	public class AndroidInterceptAudit
	{
		public static AndroidInterceptAudit Instance { get; } = new AndroidInterceptAudit();

		public bool ShowUserIdentifierTextfield { get; set; }

		/// <summary>
		/// How many starts pass before the first prompt.
		/// </summary>
		public int UsesUntilPrompt { get; set; }

		public TimeSpan TimeUntilPrompt { get; set; }

		public TimeSpan RemindLaterTimeToWait { get; set; }

		public string PromptTitle { get; set; }

		public string PositiveButtonText { get; set; }

		public string NegativeButtonText { get; set; }

		public string RemindLaterButtonText { get; set; }

		public string DontRemindButtonText { get; set; }
	}
}
