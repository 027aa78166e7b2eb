/*
 * Clickable span for a user mention in chat text; a tap opens that user's screen from the
 * notifications list or, for any other back page type, from the chats screen.
 */
using Android.Runtime;
using Android.Text.Style;
using Android.Views;
using System;
using TorteZa.Models;
using TorteZa.ViewModels;
using TorteZa.ViewModels.ChatPages;
using TorteZa.ViewModels.CommonPages;

namespace TorteZa.Droid.Helpers
{
    public class PersonSpan : ClickableSpan
    {
        private readonly int userId;
        public Type BackPageType;
        public object BackPageParameter;
        
        public PersonSpan(string userId, Type BackPageType = null)
        {
            // The id is parsed at construction, so a non-numeric id throws while the tag is
            // handled.
            this.userId = Int32.Parse(userId);
            this.BackPageType = BackPageType;
        }

        public override void OnClick(View widget)
        {
            // Ids of zero or below do nothing on tap.
            if ( userId > 0 ) {
                if (this.BackPageType == typeof(NotificationsListViewModel)) {
                    NotificationsListViewModel.getCurrentScreen().pushPersonScreen(userId);
                }
                else {
                    ChatsTelerikScreenViewModel.getCurrentScreen().pushPersonScreen(this.userId);
                }
            }
        }
    }
}
