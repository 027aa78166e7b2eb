/*
 * Backs the gift-picking screen for one member: it holds that member, loads their photo list in
 * the background and opens the gift-sending screen when a gift is tapped. getScreen hands out one
 * shared instance and points it at a new member through reparent, building a fresh instance if
 * that throws. The photo reply arrives in GetUserPhotosCallback, which merges the URIs into
 * photoUriMap under a lock and raises change notices for the photo count and the photos command.
 * Gift taps reach RunLink through MessagingCenter, and only from the page whose BindingContext is
 * this instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.Views.GiftPages;
using Xamarin.Forms;

namespace TorteZa.ViewModels.GiftPages
{
    internal class GiftPickerScreenViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared instance returned by getScreen; it stays alive between visits and is re-pointed
        /// at each new member.
        /// </summary>
        private static GiftPickerScreenViewModel pvm;

        public UserV1 person;

        private ICommand _likeCommand;

        private ICommand _menuCommand;

        private ICommand _photosCommand;

        private ICommand _profileCommand;

        private ICommand _uploadCommand;

        /// <summary>
        /// Used as a set of photo URIs: the values are always empty strings, so a URL listed twice
        /// counts once. The callback and reparent both lock it.
        /// </summary>
        private readonly Dictionary<Uri, string> photoUriMap = new Dictionary<Uri, string>();

        private GiftPickerScreenViewModel(UserV1 person)
        {
            this.person = person;
            GetScreenParameter = person;
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            // The request runs in the background, so CanRunPhotos stays false and PhotosText reads
            // 0 until the reply is merged.
            PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
            MessagingCenter.Subscribe<GiftPickerScreenPage2, int>(this, "GiftWasTapped",
                (sender, id) =>
                {
                    // Every instance ever built stays subscribed, so this check lets a tap drive
                    // only the instance bound to the tapped page.
                    if (sender.BindingContext == this)
                        RunLink(id);
                }
            );
        }

        public bool CanRunLink
        {
            get { return true; }
        }

        public bool CanRunMenu
        {
            get { return true; }
        }

        /// <summary>
        /// False until a photo reply adds at least one URI.
        /// </summary>
        public bool CanRunPhotos
        {
            get { return photoUriMap.Count > 0; }
        }

        public bool CanRunProfile
        {
            get { return true; }
        }

        public bool CanRunUpload
        {
            get { return true; }
        }

        public Uri CurImgFilePath
        {
            get
            {
                if (person == null || string.IsNullOrEmpty(person.BigImage))
                    return new Uri(Constant.ImagePathNoPhoto(person.Gender));
                return new Uri(person.BigImage);
            }
        }

        public string CurName
        {
            get
            {
                if (person == null)
                    return "";
                // For example, Name X and Age 30 give "X, 30".
                return person.Name + ", " + person.Age;
            }
        }

        public Uri DatingFormUrl
        {
            get { return new Uri("https://dating-site.example/Profile/datingformmobile/" + person.Id); }
        }

        public ICommand LikeCommand
        {
            get { return _likeCommand; }
            set
            {
                if (_likeCommand == value)
                    return;
                _likeCommand = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        public ICommand PhotosCommand
        {
            get { return _photosCommand; }
            set
            {
                if (_photosCommand == value)
                    return;
                _photosCommand = value;
                OnPropertyChanged();
            }
        }

        public string PhotosText
        {
            get
            {
                if (person == null)
                    return "";
                // Counts distinct URIs, so three photos give "3 фото"; the text is empty when no
                // member is set.
                return photoUriMap.Count + " фото";
            }
        }

        public ICommand ProfileCommand
        {
            get { return _profileCommand; }
            set
            {
                if (_profileCommand == value)
                    return;
                _profileCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand UploadCommand
        {
            get { return _uploadCommand; }
            set
            {
                if (_uploadCommand == value)
                    return;
                _uploadCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reuses the shared instance when there is one, and replaces it with a new one if reparent
        /// throws. In both cases the static screen parameter is set to the member afterwards.
        /// </summary>
        public static GiftPickerScreenViewModel getScreen(UserV1 person)
        {
            if (pvm == null)
                pvm = new GiftPickerScreenViewModel(person);
            else
                try
                {
                    pvm.reparent(person);
                }
                catch (Exception)
                {
                    pvm = new GiftPickerScreenViewModel(person);
                }
            GetScreenParameter = person;
            return pvm;
        }

        public void GetUserPhotosCallback(string callbackResult)
        {
            var dictionary = new Dictionary<Uri, string>();
            // Expects a JSON array whose items carry a FullSizeUrl. An empty array adds nothing,
            // but the notices below are still raised.
            var results = JArray.Parse(callbackResult);
            if (results.Count > 0)
            {
                foreach (var jtoken in results)
                {
                    var url = (string)jtoken["FullSizeUrl"];
                    var id = (string)jtoken["id"];
                    dictionary[new Uri(url)] = "";
                }
            }
            // The merge and the notices happen together under the same lock that reparent takes
            // when it clears the map.
            lock (photoUriMap)
            {
                foreach (var uri in dictionary.Keys)
                    photoUriMap[uri] = "";
                OnPropertyChanged(nameof(PhotosText));
                OnPropertyChanged(nameof(CanRunPhotos));
                // PhotosCommand is refreshed only when one has been assigned, and whatever is
                // assigned must be a Xamarin.Forms Command for this cast to hold.
                if (PhotosCommand != null)
                    ((Command)PhotosCommand).ChangeCanExecute();
                OnPropertyChanged(nameof(PhotosCommand));
            }
        }

        public void reparent(UserV1 person)
        {
            this.person = person;
            GetScreenParameter = person;
            // The previous member's photos go; the new member's come with the reply.
            lock (photoUriMap)
                photoUriMap.Clear();
            PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
        }

        public void RunLink(int id)
        {
            // Read before navigating, so the current parameter is passed along with this view
            // model's type.
            var screenParameter = GetScreenParameter;
            Navigation.NavigateTo(GiftSendScreenViewModel.getScreen(new GiftSendModel
                {
                    GiftId = id,
                    User = person
                }
            ), GetType(), screenParameter);
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            // Broadcasts an empty StringBuilder as the message argument.
            MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
        }
    }
}
