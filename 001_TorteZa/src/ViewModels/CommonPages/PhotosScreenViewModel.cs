/*
 * Backs one shared photo-gallery screen. getScreen creates the instance on first use and later
 * re-points it at a new owner; either way the owner's photo list is requested again. The list
 * arrives through an asynchronous data-layer callback that parses JSON into Photo objects and
 * publishes them through Photos. PhotoId marks the selected photo, which the rating commands, the
 * comments navigation and the make-main and delete actions all work on. The five cheapest ratings
 * are sent directly, while the three larger ones open the payment screen instead.
 */
using System;

using System.Collections.Generic;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.Views.PaymentPages;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels.PaymentPages;

namespace TorteZa.ViewModels.CommonPages
{
    public class PhotosScreenViewModel: BaseViewModel
    {
        /// <summary>
        /// The single shared instance from getScreen. reparent overwrites its owner fields when it
        /// is reused, but PhotoId is left as it was.
        /// </summary>
        static PhotosScreenViewModel mpvm ;
        public UserV1 userPhotosOwner;
        public int personId;
        public string personImage;
        public string personName;

        string _commentCount;
        ICommand _commentsCommand;

        string _photoId;
        string _photoNumber;

        /// <summary>
        /// Eight commands, one per entry of the tariff table in RunRate, so RateCommand[n] triggers
        /// the n-th rating.
        /// </summary>
        ICommand[] _rateCommand;

        List<Photo> _photos=new List<Photo>();

        PhotosScreenViewModel(int personId, string personNameWithAge, string personImage, UserV1 owner)
        {
            this.userPhotosOwner = owner;
            this.personId = personId;
            this.personName = personNameWithAge;
            this.personImage = personImage;

            _rateCommand =new ICommand[8];

            for (int i = 0; i < 8; i++)
            {
                // Copies the loop counter so each lambda captures its own index. Capturing i
                // directly would make every command run with the final value 8, which is past the
                // end of the tariff table.
                int ind = i;
                this._rateCommand[ind] = new Xamarin.Forms.Command(
                () => RunRate(ind)
                );
            }

            _commentsCommand = new Xamarin.Forms.Command(
                () => RunComments()
                );

            // Starts the asynchronous fetch. Photos stays the empty initial list until
            // GetUserPhotosCallback assigns the result.
            load(personId);
        }

        /// <summary>
        /// Asks the server to make the selected photo the main one. The reply text is shown on the
        /// main thread, and then the user cache and UserDAL.CurrentUser are cleared, whatever the
        /// reply says.
        /// </summary>
        public void MakeMainPhoto()
        {
            PhotoDAL.MakeMainPhotoAsync(
                (s) =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.MyDisplayActionSheet(
                            null, s, "OK");
                        UserDAL.ClearUserCache();
                        UserDAL.CurrentUser = null;
                    });
                },
                _photoId);
        }

        /// <summary>
        /// Same flow as MakeMainPhoto, for deleting the selected photo: the reply is shown on the
        /// main thread, then the user cache and CurrentUser are cleared whatever the reply text is.
        /// </summary>
        public void DeletePhoto()
        {
            PhotoDAL.DeletePhotoAsync(
                (s) =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.MyDisplayActionSheet(
                            null, s, "OK");
                        UserDAL.ClearUserCache();
                        UserDAL.CurrentUser = null;
                    });
                },
                _photoId);
        }

        public string CommentCount
        {
            get { return _commentCount; }
            set {
                if (_commentCount == value) return;

                _commentCount = value;
                OnPropertyChanged("CommentCount");
            }
        }

        public ICommand CommentsCommand
        {
            get { return _commentsCommand; }
            set {
                if (_commentsCommand == value) return;

                _commentsCommand = value;
                OnPropertyChanged("CommentsCommand");
            }
        }
            
        public bool IsFirstInited { get; set; }

        public string PhotoId
        {
            get { return _photoId; }
            set {
                if (_photoId == value) return;

                _photoId = value;
                OnPropertyChanged("PhotoId");
            }
        }

        public string PhotoNumber
        {
            get { return _photoNumber; }
            set {
                // Unlike the other setters this one has no equality check, so assigning the same
                // text still raises PhotoNumber.
                _photoNumber = value;
                OnPropertyChanged("PhotoNumber");
            }
        }

        public List<Photo> Photos
        {
            get { return _photos; }
            set {
                if (_photos == value) return;

                _photos = value;
                OnPropertyChanged("Photos");
            }
        }

        public ICommand[] RateCommand
        {
            get { return _rateCommand; }
            set {
                if (_rateCommand == value) return;

                _rateCommand = value;
                OnPropertyChanged("RateCommand");
            }
        }

        /// <summary>
        /// Both paths reload the photos and take PhotoNumber from model.CurrentPhotoText. The model
        /// is then stored as the shared screen parameter.
        /// </summary>
        public static PhotosScreenViewModel getScreen(PhotosModel model)
        {
            UserV1 owner = model.User;

            if (mpvm == null)
            {
                mpvm = new PhotosScreenViewModel(owner.Id, owner.NameWithAge, owner.Image, owner);
                mpvm.PhotoNumber = model.CurrentPhotoText;
            }
            else
            {
                mpvm.reparent(model);
            }

            BaseViewModel.GetScreenParameter = model;
            return mpvm;
        }

        /// <summary>
        /// PhotoId and Photos keep their old values here; Photos changes only when the new load
        /// completes.
        /// </summary>
        void reparent(PhotosModel model)
        {
            this.userPhotosOwner = model.User;
            this.personId = model.User.Id;
            this.personName = model.User.NameWithAge;
            this.personImage = model.User.Image;
            this.PhotoNumber = model.CurrentPhotoText;

            load(personId);
        }

        /// <summary>
        /// Each element is expected to carry FullSizeUrl, id and commentCount. A missing or
        /// relative URL makes the Uri constructor throw. An empty array yields an empty list, which
        /// still replaces the previous one.
        /// </summary>
        public void GetUserPhotosCallback(string callbackResult)
        {
            List<Photo> photos = new List<Photo>();
            JArray jArrayResult = JArray.Parse(callbackResult);
            if (jArrayResult.Count > 0)
            {
                foreach (JToken jUserToken in jArrayResult)
                {
                    string strPhotoUrl = (string)jUserToken["FullSizeUrl"];
                    string photoId = (string)jUserToken["id"];
                    string commentCount = (string)jUserToken["commentCount"];
                    photos.Add(new Photo()
                    {
                        Id = photoId,
                        Url = new Uri(strPhotoUrl),
                        CommentCount = commentCount
                    });
                }
            }
            this.Photos = photos;
        }

        public void load(int personId)
        {
            PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, personId);
        }

        /// <summary>
        /// Finds the selected photo by id; the last match wins, and ph stays null when nothing
        /// matches. It then opens the comments screen with this screen's owner data.
        /// </summary>
        public void RunComments()
        {
            Photo ph = null;
            foreach (Photo p in Photos)
            {
                if (p.Id.Equals(_photoId))
                    ph = p;
            }

            PhotoCommentsModel model = new PhotoCommentsModel
            {
                correspondentAva = new Uri(personImage),
                correspondentId = personId,
                correspondentPres = personName,
                photo = ph,
                userPhotoOwner = userPhotosOwner
            };

            // Read before the next screen's getScreen runs, so the parameter passed for the way
            // back is this screen's own, even if that call replaces the shared value.
            object _oldParameter = BaseViewModel.GetScreenParameter;
            BaseViewModel.Navigation.NavigateTo(
                PhotoCommentsTelerikScreenViewModel.getScreen(model),
                this.GetType(), _oldParameter);
        }
        
        public void RunRate(int i)
        {
            // Index i picks a tariff. For example, i = 2 gives 3, a direct rating, while i = 6
            // gives 100, which goes to payment.
            int[] priceTariff = new int[] { 1, 2, 3, 4, 5, 10, 100, 500 };
            int _priceTariff = priceTariff[i];
            // Tariffs below 10 (indexes 0 to 4) are posted as a rating of PhotoId, and the reply
            // is shown after a label. The return keeps them off the payment path.
            if (_priceTariff < 10)
            {
                PhotoDAL.PhotoRateAsync(
                    (s) =>
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.MyDisplayActionSheet(
                                null, "Оценка: " + s, "OK");
                        });
                    },
                    PhotoId, _priceTariff);
                return;
            }

            // Paid tariffs read the current user's Cash and MP balances from its JSON. Without a
            // current user the command does nothing.
            JObject jUser = UserDAL.CurrentUser;
            if (jUser != null)
            {
                string code;
                // Each paid tariff gets its own payment code. None of the eight tariffs reaches
                // the null branch.
                if (_priceTariff == 10)
                    code = "58810";
                else if (_priceTariff == 100)
                    code = "58850";
                else if (_priceTariff == 500)
                    code = "58100";
                else code = null;

                // The payment screen receives the photo id and the user's balances; the other
                // fields are fixed values.
                PaymentModel paymentModel = new PaymentModel
                {
                    code = code,
                    toUserId = 0,
                    fromUserCash = (int)jUser["Cash"],
                    fromUserMP = (int)jUser["MP"],
                    text = "",
                    isAnonym = false,
                    isShowAll = true,
                    giftId = 0,
                    isAllRegions = false,
                    photoId = PhotoId
                };

                object _oldParameter = BaseViewModel.GetScreenParameter;
                BaseViewModel.Navigation.NavigateTo(
                    PaymentScreenViewModel.getScreen(paymentModel),
                    this.GetType(), _oldParameter);
            }
        }
    }
}
