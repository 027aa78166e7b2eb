/*
 * Backs a screen where the user picks or shoots a photo, uploads it and can read the device
 * position. A single shared instance is handed out by getScreen. Each command runs an async void
 * wrapper that awaits a private worker. Every worker first calls Setup to resolve the media picker
 * and geolocator lazily. Continuations are posted through the scheduler captured at construction,
 * so property changes and navigation run on that context. After an upload attempt the owning
 * MyScreenViewModel is refreshed and navigated to again.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TorteZa.DAL;
using TorteZa.ViewModels.UserPagePages;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Geolocation;
using XLabs.Platform.Services.Media;

namespace TorteZa.ViewModels.CommonPages
{
    class UploadScreenViewModel : BaseViewModel
    {
        private readonly MyScreenViewModel qvm;
        /// <summary>
        /// Captured from the synchronization context that is current when the instance is built;
        /// the ContinueWith calls below use it so their property updates run there.
        /// </summary>
        private readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();
        /// <summary>
        /// The single shared instance; it is created on the first getScreen call and kept
        /// afterwards.
        /// </summary>
        private static UploadScreenViewModel bvm;

        private ICommand _geoCommand;
        private ImageSource _imageSource;
        private IMediaPicker _mediaPicker;
        private ICommand _menuCommand;
        private string _PositionLatitude = "N/A";

        private string _PositionLongitude = "N/A";
        private string _PositionStatus = "N/A";
        private ICommand _selectCommand;
        private ICommand _takeCommand;
        private string pageTitle = "Добавление фото";


        public bool CanRunMenu
        {
            get { return true; }
        }
        public ICommand GeoCommand
        {
            get { return _geoCommand; }
            set
            {
                if (_geoCommand == value)
                    return;

                _geoCommand = value;
                OnPropertyChanged("GeoCommand");
            }
        }
        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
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
                return pageTitle;
            }

            set
            {
                pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }
        public string PositionLatitude
        {
            get { return _PositionLatitude; }
            set
            {
                _PositionLatitude = value;
                OnPropertyChanged("PositionLatitude");
            }
        }
        public string PositionLongitude
        {
            get { return _PositionLongitude; }
            set
            {
                _PositionLongitude = value;
                OnPropertyChanged("PositionLongitude");
            }
        }
        public string PositionStatus
        {
            get { return _PositionStatus; }
            set
            {
                _PositionStatus = value;
                OnPropertyChanged("PositionStatus");
            }
        }
        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (_selectCommand == value)
                    return;

                _selectCommand = value;
                OnPropertyChanged("SelectCommand");
            }
        }
        public ICommand TakeCommand
        {
            get { return _takeCommand; }
            set
            {
                if (_takeCommand == value)
                    return;

                _takeCommand = value;
                OnPropertyChanged("TakeCommand");
            }
        }


        /// <summary>
        /// Private so that instances come only from getScreen; all four commands are enabled from
        /// the start.
        /// </summary>
        private UploadScreenViewModel(MyScreenViewModel qvm)
        {
            this.qvm = qvm;
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _selectCommand = new Command(RunSelect, () => true);
            _takeCommand = new Command(RunTake, () => true);

            _geoCommand = new Command(RunGetPosition, () => true);
        }
        /// <summary>
        /// Only the first call's qvm is stored in the instance; later calls reuse that instance and
        /// only replace the static GetScreenParameter, which is passed back when navigating after
        /// an upload.
        /// </summary>
        public static UploadScreenViewModel getScreen(MyScreenViewModel qvm)
        {
            if (bvm == null)
            {
                bvm = new UploadScreenViewModel(qvm);
            }

            GetScreenParameter = qvm;

            return bvm;
        }
        /// <summary>
        /// Async void so it can be bound to a Command; the debug line runs only after the position
        /// attempt finishes.
        /// </summary>
        public async void RunGetPosition()
        {
            await GetPosition();

            Navigation.MyDebug("RunGetPosition!!!");
        }
        public void RunMenu()
        {
            Navigation.ShowMenu();

            // Tells subscribers the menu was opened; the empty StringBuilder is just the message
            // argument.
            MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
        }
        public async void RunSelect()
        {
            await SelectPicture();

            Navigation.MyDebug("RunSelect!!!");
        }
        public async void RunTake()
        {
            await TakePicture();

            Navigation.MyDebug("RunTake!!!");
        }


        #region Camera
        /// <summary>
        /// The three fields are cleared before the request so the old fix isn't shown while
        /// waiting; the new values are then set by the continuation.
        /// </summary>
        private async Task GetPosition()
        {
            Setup();

            // A new token source is made on every call and stored in the field.
            cancelSource = new CancellationTokenSource();

            PositionStatus = string.Empty;
            PositionLatitude = string.Empty;
            PositionLongitude = string.Empty;

            // Waits at most 10000 ms, that is 10 seconds; the result is handled in the
            // continuation rather than by awaiting the task directly, so faults are shown in
            // PositionStatus and not thrown.
            await geolocator.GetPositionAsync(timeout: 10000, cancelToken: cancelSource.Token, includeHeading: true)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        // A GeolocationException shows its error code; any other fault shows
                        // its message.
                        PositionStatus = (t.Exception.InnerException as GeolocationException)?.Error.ToString() ?? t.Exception.InnerException.Message;
                    }
                    else if (t.IsCanceled)
                    {
                        PositionStatus = "Canceled";
                    }
                    else
                    {
                        PositionStatus = t.Result.Timestamp.ToString("G");
                        // N4 keeps four decimals, so a latitude of 55.755826 shows as "La:
                        // 55.7558", with separators set by the current culture.
                        PositionLatitude = "La: " + t.Result.Latitude.ToString("N4");
                        PositionLongitude = "Lo: " + t.Result.Longitude.ToString("N4");
                    }
                }, _scheduler);
        }
        /// <summary>
        /// Any exception from the picker, the preview or navigation reaches the outer catch, and
        /// the method ends with no message.
        /// </summary>
        private async Task SelectPicture()
        {
            Setup();

            ImageSource = null;

            try
            {
                // With this picker the camera option has no use, but MaxPixelDimension 400 limits
                // the image size.
                MediaFile file = await _mediaPicker.SelectPhotoAsync(new CameraMediaStorageOptions
                {
                    DefaultCamera = CameraDevice.Front,
                    MaxPixelDimension = 400
                });

                ImageSource = ImageSource.FromStream(() =>
                {
                    return file.Source;
                });

                try
                {
                    // Success is an "ID" string with at least one character. If "ID" is missing
                    // the cast yields null and .Length throws, so the inner catch shows the same
                    // error as a failed parse or upload.
                    JObject jo = JObject.Parse(PhotoDAL.UploadPhoto(file.Source));
                    if (((string)jo["ID"]).Length > 0)
                    {
                        Navigation.MessageBox("Фото", "Фото добавлено!");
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

                // Runs whether the upload worked or not, so the owning screen is refreshed and
                // shown again either way.
                qvm.reparent(qvm.person);
                Navigation.NavigateTo(qvm, this.GetType(), GetScreenParameter);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Each service is resolved only while its field is null, so the geolocator event handlers
        /// are attached once per instance. The picker from DependencyService is preferred, and
        /// IDevice.MediaPicker from the XLabs resolver is the fallback.
        /// </summary>
        private void Setup()
        {
            if (_mediaPicker == null)
            {
                var device = Resolver.Resolve<IDevice>();

                _mediaPicker = DependencyService.Get<IMediaPicker>() ?? device.MediaPicker;
            }

            if (geolocator == null)
            {
                geolocator = DependencyService.Get<IGeolocator>();
                geolocator.PositionError += OnListeningError;
                geolocator.PositionChanged += OnPositionChanged;
            }
        }
        /// <summary>
        /// Same flow as SelectPicture, but driven by a ContinueWith on the UI scheduler instead of
        /// try/await.
        /// </summary>
        private async Task TakePicture()
        {
            Setup();

            ImageSource = null;

            CameraMediaStorageOptions cmso = new CameraMediaStorageOptions
            {
                DefaultCamera = CameraDevice.Front,
                MaxPixelDimension = 400
            };
            await _mediaPicker.TakePhotoAsync(cmso)
                .ContinueWith(t =>
                {
                    // A faulted or canceled capture returns null from the continuation and leaves
                    // ImageSource null with no message shown.
                    if (t.IsFaulted)
                    {
                        string s = t.Exception.InnerException.ToString();
                    }
                    else if (!t.IsCanceled)
                    {
                        MediaFile file = t.Result;

                        ImageSource = ImageSource.FromStream(() =>
                        {
                            return file.Source;
                        });

                        try
                        {
                            JObject jo = JObject.Parse(PhotoDAL.UploadPhoto(file.Source));
                            // As in SelectPicture, a missing or empty "ID" or any exception counts
                            // as a failed upload.
                            if (((string)jo["ID"]).Length > 0)
                            {
                                Navigation.MessageBox("Фото", "Фото добавлено!");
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
                        
                        qvm.reparent(qvm.person);

                        Navigation.NavigateTo(qvm, this.GetType(), GetScreenParameter);
                        return file;
                    }
                    return null;
                }, _scheduler);
        }

        private void OnListeningError(object sender, PositionErrorEventArgs e)
        {

        }
        private void OnPositionChanged(object sender, PositionEventArgs e)
        {

        }

        private CancellationTokenSource cancelSource;
        private IGeolocator geolocator;
        #endregion Camera
    }
}
