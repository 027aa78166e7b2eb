/*
 * Builds the profile screen for one user as a single shared view model: the first call to
 * getScreen constructs it, and later calls reuse it and point it at a new user. Loading photos is
 * asynchronous. GetUserPhotosCallback turns the JSON reply into the Photos list, and when the list
 * is empty it adds a placeholder. It then refreshes the photo count text and whether the photos
 * command can run. Uploading goes through RunUpload's question dialog, then SelectPicture or
 * TakePicture, and each successful upload requests the photo list again, so the screen refreshes
 * through the same callback.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorteZa.Interfaces;
using XLabs.Ioc;
using System.Windows.Input;
using System.Collections.Generic;
using TorteZa.Models;
using Newtonsoft.Json.Linq;
using TorteZa.DAL;
using TorteZa.Models.ElraTor;
using TorteZa.Models.PageModels;
using XLabs.Platform.Services;
using XLabs.Platform.Services.Media;
using TorteZa.Interfaces.Services;
using TorteZa.ViewModels.CommonPages;
using Plugin.Media;
using Plugin.Media.Abstractions;
using TorteZa.Views;
using TorteZa.Data;

namespace TorteZa.ViewModels.UserPagePages
{
    public class MyScreenViewModel : BaseViewModel, IPhotosCarouselContainer, IPageTitleNameAndCityViewModel, IDateFormContainer
    {
        /// <summary>
        /// Holds the one shared instance; it is set only by getScreen, and UpdateMe does nothing
        /// while it is still null.
        /// </summary>
        private static MyScreenViewModel pvm;
        public UserV1 person;
        /// <summary>
        /// Captured while the object is being built, so construction must happen on a thread with a
        /// synchronization context (normally the UI thread); otherwise
        /// FromCurrentSynchronizationContext throws InvalidOperationException.
        /// </summary>
        private readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();
        private string _currentCommentCount;
        private string _currentPhotoId;
        private ImageSource _imageSource;
        private bool _isShowButtons;
        private List<Photo> _photos = new List<Photo>();
        private ICommand _likeCommand;
        private ICommand _linkCommand;
        private IMediaPicker _mediaPicker;
        private ICommand _menuCommand;
        private string _photoNumber;
        private ICommand _photosCommand;
        private ICommand _selectCommand;
        private ICommand _takeCommand;
        private ICommand _uploadCommand;

        private MyScreenViewModel(UserV1 person)
        {
            this.person = person;
            this.User = person;
            this._menuCommand = new Command(this.RunMenu, () => this.CanRunMenu);
            this._linkCommand = new Command(this.RunLink, () => this.CanRunLink);

            this._uploadCommand = new Command(this.RunUpload, () => this.CanRunUpload);
            this._photosCommand = new Command(this.RunPhotos, () => this.CanRunPhotos);
            this._selectCommand = new Command(this.RunSelect, () => true);
            this._takeCommand = new Command(this.RunTake, () => true);
            // The constructor starts the photo fetch, so Photos holds an empty list until
            // GetUserPhotosCallback runs.
            PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
        }

        /// <summary>
        /// Swaps the user on the shared instance and does not fetch photos again; reparent is the
        /// path that reloads them.
        /// </summary>
        public static void UpdateMe(UserV1 person)
        {
            if (pvm == null)
                return;

            pvm.person = person;
            pvm.User = person;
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
        /// This is the can-execute test of PhotosCommand, so the command's ChangeCanExecute must be
        /// raised whenever the photo list is replaced, as GetUserPhotosCallback does.
        /// </summary>
        public bool CanRunPhotos
        {
            get { return this._photos.Count > 0; }
        }

        public bool CanRunUpload
        {
            get { return true; }
        }

        public Uri CurImgFilePath
        {
            get
            {
                // Falls back to a gender-based no-photo image path from Constant when the user has
                // no large image.
                if (person == null || string.IsNullOrEmpty(person.BigImage))
                    return new Uri(Constant.ImagePathNoPhoto(person.Gender));
                else
                    return new Uri(person.BigImage);
            }
        }

        public string CurName
        {
            get
            {
                if (person == null)
                    return "";
                else
                    return person.Name + ", " + person.Age;
            }
        }

        public Uri DatingFormUrl
        {
            get    {
                    return new Uri(
                        "https://dating.example/Profile/datingformmobile/" +
                        person.Id);
                }
        }

        public ImageSource ImageSource
        {
            get { return this._imageSource; }
            set
            {
                this._imageSource = value;
                this.OnPropertyChanged("ImageSource");
            }
        }

        public ICommand LikeCommand
        {
            get { return this._likeCommand; }
            set
            {
                if (this._likeCommand == value)
                    return;

                this._likeCommand = value;
                this.OnPropertyChanged("LikeCommand");
            }
        }

        public ICommand LinkCommand
        {
            get { return this._linkCommand; }
            set
            {
                if (this._linkCommand == value)
                    return;

                this._linkCommand = value;
                this.OnPropertyChanged("LinkCommand");
            }
        }

        public ICommand MenuCommand
        {
            get { return this._menuCommand; }
            set
            {
                if (this._menuCommand == value)
                    return;

                this._menuCommand = value;
                this.OnPropertyChanged("MenuCommand");
            }
        }

        public ICommand PhotosCommand
        {
            get { return this._photosCommand; }
            set
            {
                if (this._photosCommand == value)
                    return;

                this._photosCommand = value;
                this.OnPropertyChanged("PhotosCommand");
            }
        }

        public string PhotosText
        {
            get
            {
                if (person == null)
                    return "";
                else
                    return this.Photos.Count + " фото";
            }
        }

        public ICommand SelectCommand
        {
            get { return this._selectCommand; }
            set
            {
                if (this._selectCommand == value)
                    return;

                this._selectCommand = value;
                this.OnPropertyChanged("SelectCommand");
            }
        }

        public ICommand TakeCommand
        {
            get { return this._takeCommand; }
            set
            {
                if (this._takeCommand == value)
                    return;

                this._takeCommand = value;
                this.OnPropertyChanged("TakeCommand");
            }
        }

        public ICommand UploadCommand
        {
            get { return this._uploadCommand; }
            set
            {
                if (this._uploadCommand == value)
                    return;

                this._uploadCommand = value;
                this.OnPropertyChanged("UploadCommand");
            }
        }

        /// <summary>
        /// Returns the shared instance. The first call constructs it, which also starts a photo
        /// fetch. Later calls go through reparent, which switches the user and fetches again. Every
        /// call stores the user in GetScreenParameter, which RunPhotos later passes on when it
        /// navigates.
        /// </summary>
        public static MyScreenViewModel getScreen(UserV1 person)
        {
            if (pvm == null)
            {
                pvm = new MyScreenViewModel(person);
            }
            else
            {
                pvm.reparent(person);
            }
            BaseViewModel.GetScreenParameter = person;
            return pvm;
        }

        public void GetUserPhotosCallback(string callbackResult)
        {
            // The message goes out before the reply is parsed, so subscribers hear it even if
            // parsing then throws.
            MessagingCenter.Send(this, "SetItems");

            var res = new List<Photo>();

            // Expects a JSON array; each element supplies FullSizeUrl, id and commentCount, and
            // FullSizeUrl must be an absolute URI for the Uri constructor.
            var photosList = JArray.Parse(callbackResult);
            if (photosList.Count > 0)
            {
                foreach (var photo in photosList)
                {
                    string img = (string)photo["FullSizeUrl"];
                    string id = (string)photo["id"];
                    string commentCount = (string)photo["commentCount"];
                    res.Add(new Photo { Id = id, Url = new Uri(img), CommentCount = commentCount});
                }
            }

            // An empty reply still leaves one entry: a placeholder with an empty Id and a local
            // Path instead of a Url. RunPhotos treats a single entry with a Path as the signal to
            // offer an upload rather than open the gallery.
            if (res.Count==0)
				res.Add(new Photo
				{
					Id = "",
					Path = Constant.ImagePathNoPhotoBig(person.Gender),
					CommentCount = "",
				}
					);

			// A new list is a different reference, so the Photos setter always raises its change
			// here.
			Photos = res;
            OnPropertyChanged("PhotosText");
            OnPropertyChanged("CanRunPhotos");
            (PhotosCommand as Command).ChangeCanExecute();
            OnPropertyChanged("PhotosCommand");
        }

        /// <summary>
        /// Changes the user without raising User, then starts a new photo fetch whose callback
        /// replaces Photos.
        /// </summary>
        public void reparent(UserV1 person)
        {
            this.person = person;
            PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
        }

        public void RunLink()	
        {
			// Reads a cached database item by a composed key and only writes it to debug output.
			var item = TorteZa.Data.TorteZaDatabase.GetItem(DBCacheItem.GetKey("cik-ticket", "dct", false));
            Navigation.MyDebug(item + "");
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            // Sends "MenuWasRun" with an empty StringBuilder as the argument after the menu is
            // shown.
            MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
        }

        /// <summary>
        /// async void, so an exception escaping SelectPicture is not observed by any caller.
        /// </summary>
        public async void RunSelect()
        {
            await SelectPicture();
        }

        public async void RunTake()
        {
            await TakePicture();
        }

        public void RunUpload()
        {
            // The callback receives the chosen button text, or null when the dialog is closed, and
            // compares it by exact string. The option " Выбрать фото " includes its surrounding
            // spaces, so the literals below must stay identical to the checks above.
            Navigation.MyQuestion(
                            (string res) =>
                            {
                                if (res != null)
                                {
                                    if (res.Equals(" Выбрать фото "))
                                    {
                                        RunSelect();
                                    }
                                    else if (res.Equals("Сделать снимок"))
                                    {
                                        RunTake();
                                    }
                                }
                            },
                            "Новое фото",
                            "Сделать снимок",
                            " Выбрать фото "
                            );
        }

        /// <summary>
        /// Gets a picture from the media picker with the front camera as the default, previews it,
        /// and uploads it. If the pick or the preview step throws, the outer catch ends the method
        /// with no message, while upload failures show an error box.
        /// </summary>
        private async Task SelectPicture()
        {
            Setup();
            // The camera permission is awaited before the picker is used.
            await DependencyService.Get<IPermissionService>().GetCameraPermission();
            
            // Cleared first so that the preview does not keep showing a previous picture while the
            // picker is open.
            ImageSource = null;
            try
            {

			var file = await _mediaPicker.SelectPhotoAsync(new CameraMediaStorageOptions
			{
				DefaultCamera = CameraDevice.Front
			});

			ImageSource = ImageSource.FromStream(() => file.Source);
			try
			{
				// The upload runs synchronously and must return a JSON object with a non-empty
				// "ID". An empty ID takes the else branch, and a missing ID or unparsable reply
				// throws and lands in the catch, so both show the error box.
				if (((string)JObject.Parse(PhotoDAL.UploadPhoto(file.Source))["ID"]).Length > 0)
				{
					Navigation.MessageBox("Фото", "Фото добавлено!");
					// A successful upload refetches the list, and GetUserPhotosCallback then
					// refreshes the count and the command state.
					PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
				}
				else
				{
					Navigation.MessageBox("Фото", "Ошибка добавления фото!");
				}
			}
			catch (Exception)
			{
				Navigation.MessageBox("Фото", "Ошибка добавления фото!");
			}
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resolves the media picker once and caches it. An implementation registered with
        /// DependencyService is preferred, with the XLabs device's picker as the fallback.
        /// </summary>
        private void Setup()
        {
            if (this._mediaPicker == null)
            {
                var device = Resolver.Resolve<XLabs.Platform.Device.IDevice>();
                this._mediaPicker = DependencyService.Get<IMediaPicker>() ?? device.MediaPicker;
            }
        }

        private async Task TakePicture()
        {
			// CrossMedia must be initialized before its availability flags are read.
			await CrossMedia.Current.Initialize();

			// Stops with a message when there is no camera or the platform cannot take photos.
			if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
			{
				Navigation.MessageBox("Не найденакамера", "Не обнаружена доступная камера!");
				return;
			}

			// The photo is stored under a fixed directory and file name for each shot.
			var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
			{
				Directory = "Sample",
				Name = "test.jpg"
			});

			// A null file means no photo came back, for example when the capture is cancelled, so
			// nothing is previewed or uploaded.
			if (file == null)
				return;

			// GetStream opens a new stream on each call, so the preview and the upload each read
			// their own.
			var str = file.GetStream();

			ImageSource = ImageSource.FromStream(() => str);

			try
			{
				// Same success rule as in SelectPicture: a non-empty "ID" in the JSON reply counts
				// as success, and anything else shows the error box.
				if (((string)JObject.Parse(PhotoDAL.UploadPhoto(file.GetStream()))["ID"]).Length > 0)
				{
					Navigation.MessageBox("Фото", "Фото добавлено!");
					PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
				}
				else
				{
					Navigation.MessageBox("Фото", "Ошибка добавления фото!");
				}
			}
			catch (Exception)
			{
				Navigation.MessageBox("Фото", "Ошибка добавления фото!");
			}

			// Disposed only after the upload attempt, because the upload reads from the file's
			// stream.
			file.Dispose();
		}
		/// <summary>
		/// Captures through the XLabs picker and continues on _scheduler, so ImageSource and the
		/// message boxes are set from the context captured at construction. The photo is rotated by
		/// the platform service before upload, and the continuation yields null when the capture
		/// faulted or was cancelled.
		/// </summary>
		private async Task TakePictureOld()
		{
			Setup();

			await DependencyService.Get<IPermissionService>().GetCameraPermission();


			ImageSource = null;
			await _mediaPicker.TakePhotoAsync(new CameraMediaStorageOptions { DefaultCamera = CameraDevice.Front, MaxPixelDimension = 400 })
			.ContinueWith(t =>
				   {
					   if (t.IsFaulted)
					   {
						   var innerException = t.Exception.InnerException;
						   innerException.ToString();
					   }
					   else if (t.IsCanceled)
					   {
					   }
					   else
					   {
						   var mediaFile = t.Result;

						   ImageSource = ImageSource.FromStream(() => mediaFile.Source);

						   try
						   {
							   var rotatedStream = DependencyService.Get<IPlatformDependentServices>().rotate(mediaFile);
							   if (((string)JObject.Parse(PhotoDAL.UploadPhoto(rotatedStream))["ID"]).Length > 0)
							   {
								   Navigation.MessageBox("Фото", "Фото добавлено!");
								   PhotoDAL.GetUserPhotosAsync(GetUserPhotosCallback, person.Id);
							   }
							   else
							   {
								   Navigation.MessageBox("Фото", "Ошибка добавления фото!");
							   }
						   }
						   catch (Exception)
						   {
							   Navigation.MessageBox("Фото", "Ошибка добавления фото!");
						   }

						   return mediaFile;
					   }

					   return null;
				   }, this._scheduler);
		}

		public UserV1 User { get { return person; }
            set
            {
                // Compares references, so assigning the same user object raises no change.
                if (person == value)
                    return;

                person = value;
                OnPropertyChanged("User");
            }
        }

        public event EventHandler TitleChanged;
        public bool IsOnline
        {
            get { return true; }
        }

        public string TitleCity
        {
            // Resolves the city name from the user's city id; the setter ignores assignments.
            get { return Global.Location.GeoHelper.GetCityNameById(this.User.CityId); }
            set { }
        }

        public string TitleName
        {
            // Mirrors CurName; assignments are ignored.
            get { return CurName; }
            set { }
        }

        public string CurrentCommentCount
        {
            get { return _currentCommentCount; }
            set
            {
                if (_currentCommentCount == value)
                {
                    return;
                }

                _currentCommentCount = value;
                OnPropertyChanged("CurrentCommentCount");
            }
        }

        public string CurrentPhotoId
        {
            get { return _currentPhotoId; }
            set
            {
                if (_currentPhotoId == value)
                    return;
                _currentPhotoId = value;
                OnPropertyChanged("CurrentPhotoId");
            }
        }

        public bool IsShowButtons
        {
            get { return _isShowButtons; }
            set
            {
                // Raises a change on every assignment, even when the value is unchanged.
                _isShowButtons = value;
                OnPropertyChanged("IsShowButtons");
            }
        }

        public string PhotoNumber
        {
            get { return _photoNumber; }
            set
            {
                if (_photoNumber == value)
                    return;
                _photoNumber = value;
                OnPropertyChanged("PhotoNumber");
            }
        }

        public List<Photo> Photos
        {
            get { return _photos; }
            set
            {
                if (_photos == value)
                    return;
                _photos = value;
                OnPropertyChanged("Photos");
            }
        }

        public void RunPhotos()
        {
                if (_photos.Count > 0)
                {
                    try
                    {
                        // A single entry with a Path is the placeholder from
                        // GetUserPhotosCallback, so the upload prompt opens instead of the
                        // gallery.
                        if (_photos.Count == 1 && !String.IsNullOrEmpty(_photos[0].Path))
                        {
                            RunUpload();
                            return;
                        }

                        var parameter = GetScreenParameter;

                        // The gallery receives the current user and the PhotoNumber text; the
                        // parameter saved by getScreen is passed along with the navigation.
                        var userPhotosModel = new PhotosModel
                        {
                            User = this.person,
                            CurrentPhotoText = this.PhotoNumber
                        };

                        // Any exception from building the model or navigating is swallowed, so a
                        // failure here leaves the user on this screen.
                        Navigation.NavigateTo(PhotosScreenViewModel.getScreen(userPhotosModel), GetType(), parameter);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

	}
}
