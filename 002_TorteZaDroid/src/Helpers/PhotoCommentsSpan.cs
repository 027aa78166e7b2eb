/*
 * Clickable span that opens the comments screen for one photo. The constructor builds the whole
 * PhotoCommentsModel up front, with the current user as both correspondent and photo owner, and a
 * tap navigates to that model.
 */
using Android.Runtime;
using Android.Text.Style;
using Android.Views;
using System;
using TorteZa.DAL;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels;
using TorteZa.ViewModels.ChatPages;
using TorteZa.ViewModels.CommonPages;

namespace TorteZa.Droid.Helpers
{
    public class PhotoCommentsSpan :  ClickableSpan
    {
        private readonly PhotoCommentsModel photoModel;

        public Type BackPageType;
        public object BackPageParameter;


        public PhotoCommentsSpan(string image, string photoId, Type backPageType, object backPageParam = null)
        {
            this.BackPageType = backPageType;
            this.BackPageParameter = backPageParam;
            // Copies the current user into a UserV1 whose Id, Image and Name fill the model below.
            UserV1 correspondentUser = new UserV1(UserDAL.CurrentUser);
            Photo photo = new Photo();
            photo.Id = photoId;
            // new Uri throws on a string that is not a valid absolute URI, so a bad image address
            // fails in the constructor.
            photo.Url = new Uri(image);

            photoModel = (new PhotoCommentsModel()
                                {
                                    correspondentId = correspondentUser.Id,
                                    correspondentAva = new Uri(correspondentUser.Image),
                                    correspondentPres = correspondentUser.Name,
                                    userPhotoOwner = correspondentUser,
                                    photo = photo
                                });
        }

        public override void OnClick(View widget)
        {
            if ( photoModel != null ) {
               // With no back page type the way back leads to the notifications list.
               BaseViewModel.Navigation.NavigateTo(PhotoCommentsTelerikScreenViewModel.getScreen(photoModel), this.BackPageType ?? typeof(NotificationsListViewModel), this.BackPageParameter);
            }
        }
    }
}
