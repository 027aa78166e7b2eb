/*
 * Backs the "Хочу сюда" screen, which shows a shuffled list of users who are actively searching
 * and offers a paid action for the current user. Each getScreen call builds a new instance. The
 * constructor subscribes to person taps, sets the region index and starts an asynchronous user
 * fetch. When the fetch returns, ActiveSearchUsersCallback fills ActiveSearchUsers. RunPayment
 * reads the current user's balances and passes them to the payment screen.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.Views.CommonPages;
using Xamarin.Forms;

namespace TorteZa.ViewModels.CommonPages
{
    public class WantHereScreenViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the latest instance; getScreen overwrites it on every call.
        /// </summary>
        private static WantHereScreenViewModel wvm;

        private List<UserV1> _activeSearchUsers = new List<UserV1>();
        /// <summary>
        /// 1 is set in the constructor; RunPayment treats only 0 as "all regions".
        /// </summary>
        private int _indexAllRegions = 0;
        private ICommand _menuCommand;
        private ICommand _paymentCommand;
        private ICommand _wantHereCommand;


        private WantHereScreenViewModel()
        {
            // Every instance subscribes, so the BindingContext check lets only the instance bound
            // to the tapping page navigate; the null source given as the last argument accepts
            // taps from any page.
            MessagingCenter.Subscribe<WantHereScreenPage2, UserV1>(this, "PersonWasTapped",
                (sender, person) =>
                {
                    if (sender.BindingContext == this)
                        Navigation.NavigateTo(ViewModels.UserPagePages.PersonScreenViewModel.getScreen(person), this.GetType(), null);
                },
                default(WantHereScreenPage2));

            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _paymentCommand = new Command(RunPayment, () => CanRunPayment);
            IndexAllRegions = 1;
            _wantHereCommand = new Command(RunWantHere, () => CanRunWantHere);

            // Only starts the request; the list is filled later, when the DAL invokes the
            // callback.
            UserDAL.GetActiveSearchUsersAsync(ActiveSearchUsersCallback);
        }

        public List<UserV1> ActiveSearchUsers
        {
            get { return _activeSearchUsers; }
            set
            {
                if (_activeSearchUsers == value)
                    return;

                _activeSearchUsers = value;
                OnPropertyChanged("ActiveSearchUsers");
            }
        }
        public bool CanRunMenu
        {
            get { return true; }
        }
        public bool CanRunPayment
        {
            get { return true; }
        }
        public bool CanRunWantHere
        {
            get { return true; }
        }
        public System.Uri ImgFilePath
        {
            get 
            {
                // false - Female
                // true - Male
                string link;
                // Without a current user, falls back to the female "no photo" image; Gender 1
                // selects the male images.
                if (Menu.Me != null)
                {
                    // Gender is read as an int, and only the value 1 counts as male.
                    bool isMale = ((int)Menu.Me["Gender"] == 1);
                    if (!string.IsNullOrEmpty((string)Menu.Me["Photo"]))
                    {
                        string photo = (string)Menu.Me["Photo"];
                        // A photo that is still in moderation is stored as this file name, so a
                        // local placeholder replaces the server image.
                        if (photo.Contains("no_photo_moderation.png"))
                            link = TorteZa.Constant.ImagePathNoPhotoModeration(isMale);
                        else
                            link = ImageHelper.GetImageUri160(photo);
                    }
                    else
                        link = TorteZa.Constant.ImagePathNoPhoto(isMale);
                }
                else
                {
                    link = TorteZa.Constant.ImagePathNoPhoto(false);
                }

                return new System.Uri(link);
            }
        }
        public int IndexAllRegions
        {
            get { return _indexAllRegions; }
            set
            {
                if (_indexAllRegions == value)
                    return;

                _indexAllRegions = value;
                OnPropertyChanged("IndexAllRegions");
            }
        }
        public ICommand MenuCommand
        {
            get { return _menuCommand; }
            set
            {
                if (_menuCommand == value)
                    return;

                _menuCommand = value;
                OnPropertyChanged("MenuCommand");
            }
        }
        public string PageTitle
        {
            get
            {
                return "Хочу сюда";
            }
        }
        public ICommand PaymentCommand
        {
            get { return _paymentCommand; }
            set
            {
                if (_paymentCommand == value)
                    return;

                _paymentCommand = value;
                OnPropertyChanged("PaymentCommand");
            }
        }
        public ICommand WantHereCommand
        {
            get { return _wantHereCommand; }
            set
            {
                if (_wantHereCommand == value)
                    return;

                _wantHereCommand = value;
                OnPropertyChanged("WantHereCommand");
            }
        }


        /// <summary>
        /// Both branches build a new instance, so each call resubscribes and fetches the users
        /// again; GetScreenParameter is cleared because this screen takes no parameter.
        /// </summary>
        public static WantHereScreenViewModel getScreen()
        {
            if (wvm == null)
            {
                wvm = new WantHereScreenViewModel();
            }
            else
            {
                wvm = new WantHereScreenViewModel();
            }

            GetScreenParameter = null;

            return wvm;
        }
        public void RunMenu()
        {
            Navigation.ShowMenu();
        }
        public void RunWantHere()
        {
            // Navigates to a new instance from getScreen, which reloads the user list.
            Navigation.NavigateTo(getScreen(), this.GetType(), null);
        }


        #region Callback
        private static readonly System.Random random = new System.Random();
        /// <summary>
        /// Called by the DAL with the raw JSON array, or with null, in which case the current list
        /// is published unchanged.
        /// </summary>
        private void ActiveSearchUsersCallback(string jsonResult)
        {
            if (jsonResult != null)
            {
                // A first entry with Id 0 is dropped before the new users are added. For example,
                // [Id 0] plus a three-element array gives three users.
                if (_activeSearchUsers.Count > 0 && _activeSearchUsers[0].Id == 0)
                    _activeSearchUsers.RemoveAt(0);
                JArray peoples = JArray.Parse(jsonResult);
                List<UserV1> temp = _activeSearchUsers.ToList();
                for (int i = 0; i < peoples.Count; i++)
                    temp.Add(new UserV1((JObject)peoples[i]));
                // Ordering by a random key shuffles the merged list, so the order changes on each
                // load.
                _activeSearchUsers = temp.OrderBy(x => random.Next()).ToList<UserV1>();
            }
            // A new list is assigned because the setter ignores the same reference; passing
            // _activeSearchUsers itself would raise no change notification.
            ActiveSearchUsers = _activeSearchUsers.ToList();
        }
        private void RunPayment()
        {
            // With no current user nothing happens; otherwise Cash and MP are read as ints and
            // passed as the payer's balances.
            JObject jo = UserDAL.CurrentUser;
            if (jo != null)
            {
                PaymentModel ppm = new PaymentModel
                {
                    code = "56578",
                    toUserId = 0,
                    fromUserCash = (int)jo["Cash"],
                    fromUserMP = (int)jo["MP"],
                    text = "",
                    isAnonym = false,
                    isShowAll = true,
                    giftId = 0,
                    isAllRegions = (IndexAllRegions == 0)
                };
                Navigation.NavigateTo(ViewModels.PaymentPages.PaymentScreenViewModel.getScreen(ppm), this.GetType(), null);
            }
        }
        #endregion Callback
    }
}
