/*
 * Drives the search form: age range, gender, online and photo filters, and a cascading choice of
 * country, region and city, all kept in a SearchModel. The model is read from the local database
 * cache when a valid cached copy exists. Otherwise a default model is built and filled from the
 * current user's location. RunSearch writes the model back under the same key before opening the
 * results screen. The location indexes are derived from the model on every read, and setting a
 * higher level clears and refills the list and picker below it. getScreen keeps a single instance,
 * and construction also fetches a shuffled list of users who are currently searching.
 */
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorteZa.Data;
using TorteZa.DAL;
using TorteZa.Global.Location;
using TorteZa.Helpers;
using TorteZa.Models;
using TorteZa.Views.CommonPages;
using TorteZa.ViewModels.UserListPages;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views._Shared;

namespace TorteZa.ViewModels.CommonPages
{
    public class SearchScreenViewModel : BaseViewModel
    {
        /// <summary>
        /// The shared instance from getScreen, which re-reads the model on every later call.
        /// </summary>
        static SearchScreenViewModel svm;

        /// <summary>
        /// Used only to shuffle the active users list.
        /// </summary>
        static readonly Random random=new Random();

        internal SearchModel Model;

        /// <summary>
        /// Starts empty so the bound view and the callback have a list before the first fetch
        /// returns.
        /// </summary>
        List<UserV1> _activeSearchUsers = new List<UserV1>();

        /// <summary>
        /// Pickers assigned from outside. The index-setter cascades null-check them, so the
        /// cascades still work without a picker attached.
        /// </summary>
        public UIPicker SearchCityPicker;
        public UIPicker SearchRegionPicker;

        ICommand _menuCommand;

        ICommand _searchCommand;

        /// <summary>
        /// The last indexes written through the setters, used only to decide whether a set counts
        /// as a change. The getters read the model instead.
        /// </summary>
        int _selectedCityIndex;
        int _selectedCountryIndex;
        int _selectedRegionIndex;

        ICommand _selectLocationCommand;
        ICommand _setFemaleCommand;
        ICommand _setMaleCommand;
        ICommand _wantHereCommand;

        /// <summary>
        /// Defaults to twenty years before the moment this view model was built.
        /// </summary>
        public DateTime DateBirth
        {
            get;
            set;
        } = DateTime.Now.AddYears(-20);

        public SearchScreenViewModel()
        {
            // The BindingContext check ignores PersonWasTapped messages from pages bound to
            // another object.
            Xamarin.Forms.MessagingCenter.Subscribe<SearchScreenPage2, UserV1>(this,
                "PersonWasTapped", (sender, person) =>
            {
                if (sender.BindingContext == this)
                {
                    Navigation.NavigateTo(PersonScreenViewModel.getScreen(person), this.GetType(), null);
                }
            });

            _menuCommand = new Xamarin.Forms.Command(
                RunMenu,
                () => CanRunMenu
                );

            _searchCommand = new Xamarin.Forms.Command(
                RunSearch,
                () => CanRunSearch
                );

            _wantHereCommand = new Xamarin.Forms.Command(
                RunWantHere,
                () => CanRunWantHere
                );

            _setMaleCommand = new Xamarin.Forms.Command(
                SetMale,
                () => true
                );

            _setFemaleCommand = new Xamarin.Forms.Command(
                SetFemale,
                () => true
                );

            _selectLocationCommand = new Xamarin.Forms.Command(
                SelectLocation,
                () => true
                );
            // Runs asynchronously; the result arrives in ActiveSearchUsersCallback.
            UserDAL.GetActiveSearchUsersAsync(ActiveSearchUsersCallback);

            LoadSearchModelFromDB(loadLocation: true);
        }

        /// <summary>
        /// A valid cache entry is deserialized. An entry that fails to load, or a missing or
        /// invalid one, falls back to SearchModel.GetModel, and with loadLocation the user's home
        /// location is then applied. Only the valid-entry path, whether it succeeds or not, runs
        /// the notification burst in the finally block.
        /// </summary>
        public void LoadSearchModelFromDB(bool loadLocation = true)
        {
            var item = TorteZaDatabase.GetItem(DBCacheItem.GetKey("cik-searchmodel", "dct", false));

            if (item != null && item.IsValid)
            {
                try
                {
                    this.Model = SearchModel.Load(item.Item);
                    // The finally block below still runs after this return. It passes the loaded
                    // model to SearchModel.SetModel and refreshes the bound properties on the main
                    // thread.
                    return;
                }
                catch
                {
                    this.Model = SearchModel.GetModel();

                    if (loadLocation)
                        this.SelectBaseLocation();
                    return;
                }
                finally
                {
                    if (this.Model != null)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(
                            () =>
                            {
                                SearchModel.SetModel(this.Model);
                                OnPropertyChanged("CityName");
                                OnPropertyChanged("AgeFrom");
                                OnPropertyChanged("AgeTo");
                                OnPropertyChanged("IsOnlineOnly");
                                OnPropertyChanged("IsOnlyWithPhoto");
                                OnPropertyChanged("IsShowMale");
                                OnPropertyChanged("IsShowFemale");
                                // Listeners get the model itself, after the bound properties were
                                // raised.
                                Xamarin.Forms.MessagingCenter.Send(this,
                                    "ModelChanged", this.Model);
                            });
                    }
                }
            }

            // Reached only without a valid cache entry; this path raises no property changes of
            // its own.
            this.Model = SearchModel.GetModel();

            // SelectBaseLocation calls back here with loadLocation false when Model is null, which
            // keeps the two methods from recursing.
            if (loadLocation)
                this.SelectBaseLocation();
        }

        #region privates

        /// <summary>
        /// A null reply keeps the current list. Otherwise a leading entry with Id 0 is dropped, the
        /// parsed users are appended to a copy of the list, and the result is shuffled by giving
        /// each element one random sort key.
        /// </summary>
        private void ActiveSearchUsersCallback(string jsonResult)
        {
            if (jsonResult != null)
            {
                if (_activeSearchUsers.Count > 0 && _activeSearchUsers[0].Id == 0)
                    _activeSearchUsers.RemoveAt(0);
                JArray jArrayResult = JArray.Parse(jsonResult);
                List<UserV1> list = _activeSearchUsers.ToList();

                for (int i = 0; i < jArrayResult.Count; i++)
                    list.Add(new UserV1((JObject)jArrayResult[i]));
                _activeSearchUsers = list.OrderBy(x => random.Next()).ToList();
            }

            // ToList gives a new reference, so the setter's reference check always lets the
            // notification through, even after a null reply.
            ActiveSearchUsers = _activeSearchUsers.ToList();
        }

        #endregion

        #region getters/setters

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

        public int AgeFrom
        {
            get
            {
                // Stored values of 16 and below, including the default 0, read as 16. For example,
                // setting 16 stores 0 and reads back 16, while setting 25 stores and reads 25.
                if (this.Model.AgeFrom <= 16)//is 0 default value
                    return 16;
                return this.Model.AgeFrom;
            }
            set
            {
                if (this.Model.AgeFrom == value)
                    return;
                // Minimums of 16 and below are stored as 0, the model's default.
                if (value <= 16)
                    this.Model.AgeFrom = 0;
                else
                    this.Model.AgeFrom = value;
                OnPropertyChanged("AgeFrom");
            }
        }

        public int AgeTo
        {
            get
            {
                // Any stored value below 17, the default 0 included, reads as 100. The setter
                // stores values unchanged, so setting 10 reads back as 100.
                if (this.Model.AgeTo >= 17)//is 0 default value
                    return this.Model.AgeTo;
                return 100;
            }
            set
            {
                if (this.Model.AgeTo == value)
                    return;
                this.Model.AgeTo = value;
                OnPropertyChanged("AgeTo");
            }
        }

        public bool CanRunMenu
        {
            get { return true; }
        }

        public bool CanRunSearch
        {
            get { return true; }
        }

        public bool CanRunWantHere
        {
            get { return true; }
        }

        /// <summary>
        ///     Поисковой город.
        /// </summary>
        public string CityName
        {
            // An index of 0, or -1 when the city is not found, shows the selected region's name
            // instead.
            get
            {
                int i = this.SelectedCityIndex;
                if (i <= 0)
                    return this.RegionSelector[SelectedRegionIndex];
                return this.CitySelector[i];
            }
        }

        public ObservableCollection<string> CitySelector
        {
            get { return this.Model.CitySelector; }
            set
            {
                this.Model.CitySelector = value;
                OnPropertyChanged("CitySelector");
            }
        }

        /// <summary>
        ///     Список всех доступных стран.
        /// </summary>
        public ObservableCollection<string> CountrySelector
        {
            get { return this.Model.CountrySelector; }
        }

        /// <summary>
        ///     Список всех доступных полов.
        /// </summary>
        public List<string> GenderSelector
        {
            get { return this.Model.GenderSelector; }
        }

        public Uri ImgFilePath
        {
            get
            {
                string imgFilePath;
                if (Menu.Me != null)
                {
                    bool male = (int)Menu.Me["Gender"] == 1;
                    if (!String.IsNullOrEmpty((string)Menu.Me["Photo"]))
                    {
                        string path = (string)Menu.Me["Photo"];
                        if (path.Contains("no_photo_moderation.png"))
                            imgFilePath = Constant.ImagePathNoPhotoModeration(male);
                        else
                            imgFilePath = ImageHelper.GetImageUri160(path);
                    }
                    else
                    {
                        imgFilePath = Constant.ImagePathNoPhoto(male);
                    }
                }
                else
                {
                    imgFilePath = Constant.ImagePathNoPhoto(false);
                }

                return new Uri(imgFilePath);
            }
        }

        public bool IsOnlineOnly
        {
            get { return this.Model.IsOnlineOnly; }
            set
            {
                this.Model.IsOnlineOnly = value;
                OnPropertyChanged("IsOnlineOnly");
            }
        }

        public bool IsOnlyWithPhoto
        {
            get { return this.Model.IsOnlyWithPhoto; }
            set
            {
                this.Model.IsOnlyWithPhoto = value;
                OnPropertyChanged("IsOnlyWithPhoto");
            }
        }

        public bool IsShowFemale
        {
            // Only SelectedGender 1 counts as male; 2 and any other value, 0 included, show as
            // female.
            get { return this.Model.SelectedGender != 1; }
        }

        public bool IsShowMale
        {
            get { return this.Model.SelectedGender == 1; }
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

        /// <summary>
        ///     Список регионов(производится фильтрация по стране).
        /// </summary>
        public ObservableCollection<string> RegionSelector
        {
            get { return this.Model.RegionSelector; }
            set
            {
                this.Model.RegionSelector = value;
                OnPropertyChanged("RegionSelector");
            }
        }

        public ICommand SearchCommand
        {
            get { return _searchCommand; }
            set
            {
                if (_searchCommand == value)
                    return;
                _searchCommand = value;
                OnPropertyChanged("SearchCommand");
            }
        }

        /// <summary>
        ///     City index.
        /// </summary>
        public int SelectedCityIndex
        {
            // Derived from the model's selected city on every read, so it follows a model reloaded
            // from the cache. It is -1 when that city is not in the list.
            get { return this.CitySelector.IndexOf(this.Model.GetSelectedCity()); }
            set
            {
                // value must be a valid index into CitySelector. The model is updated even when
                // the index is unchanged, and notifications fire for index 0 or a new index.
                this.Model.SetSelectedCityId(this.CitySelector[value]);
                if (value == 0 || _selectedCityIndex != value)
                {
                    _selectedCityIndex = value;

                    OnPropertyChanged("SelectedCityIndex");
                    OnPropertyChanged("CityName");
                }
            }
        }

        public int SelectedCountryIndex
        {
            get { return this.CountrySelector.IndexOf(this.Model.GetSelectedCountry()); }
            set
            {
                var countryChanged = this.Model.SetSelectedCountryId(this.CountrySelector[value]);

                // The stored index may belong to an earlier model (one re-read from the cache), so
                // a change of the model's country cascades too.
                if (countryChanged || _selectedCountryIndex != value)
                {
                    OnPropertyChanged("SelectedCountryIndex");

                    // Order matters here. The region list is cleared and the picker reset before
                    // SelectedRegionIndex = 0, which itself cascades into the city list. Only then
                    // is the region picker filled from RegionSelector.
                    RegionSelector = null;
                    if (SearchRegionPicker != null)
                        SearchRegionPicker.SelectedIndex = 0;

                    SelectedRegionIndex = 0;
                    if (SearchRegionPicker != null)
                        UIPicker.populateItems(SearchRegionPicker, RegionSelector);
                }

                // Stored whether or not the cascade ran.
                _selectedCountryIndex = value;
            }
        }

        public string SelectedGender
        {
            // SelectedGender 1 maps to the first GenderSelector entry and 2 to the second.
            get { return this.Model.GenderSelector[this.Model.SelectedGender - 1]; }
            set
            {
                // Any text other than the first entry becomes 2.
                this.Model.SelectedGender = this.Model.GenderSelector[0] == value ? 1 : 2;
                OnPropertyChanged("SelectedGender");
            }
        }

        public int SelectedRegionIndex
        {
            get { return this.RegionSelector.IndexOf(this.Model.GetSelectedRegion()); }
            set
            {
                var regionChanged = this.Model.SetSelectedRegionId(this.RegionSelector[value]);

                // Index 0 always cascades, so selecting the first region again still resets the
                // city list; so does a change of the model's region.
                if (regionChanged || value == 0 || _selectedRegionIndex != value)
                {
                    OnPropertyChanged("SelectedRegionIndex");

                    // Same order as the country cascade: clear the city list, reset the picker,
                    // select city 0 (which raises CityName), then refill the picker.
                    CitySelector = null;
                    if (SearchCityPicker != null)
                        SearchCityPicker.SelectedIndex = 0;

                    SelectedCityIndex = 0;
                    if (SearchCityPicker != null)
                        UIPicker.populateItems(SearchCityPicker, CitySelector);
                }

                _selectedRegionIndex = value;
            }
        }

        public ICommand SelectLocationCommand
        {
            get { return _selectLocationCommand; }
            set
            {
                if (_selectLocationCommand == value)
                    return;
                _selectLocationCommand = value;
                OnPropertyChanged("SelectLocationCommand");
            }
        }

        public ICommand SetFemaleCommand
        {
            get { return _setFemaleCommand; }
            set
            {
                if (_setFemaleCommand == value)
                    return;
                _setFemaleCommand = value;
                OnPropertyChanged("SetFemaleCommand");
            }
        }

        public ICommand SetMaleCommand
        {
            get { return _setMaleCommand; }
            set
            {
                if (_setMaleCommand == value)
                    return;
                _setMaleCommand = value;
                OnPropertyChanged("SetMaleCommand");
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

        #endregion getters/setters


        /// <summary>
        /// A reused instance re-reads the cached model, or rebuilds the default, on every call; the
        /// shared screen parameter is always cleared.
        /// </summary>
        public static SearchScreenViewModel getScreen()
        {
            if (svm == null)
            {
                svm = new SearchScreenViewModel();
            }
            else
            {
                svm.LoadSearchModelFromDB(loadLocation: true);
            }

            BaseViewModel.GetScreenParameter = null;

            return svm;
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            Xamarin.Forms.MessagingCenter.Send(this, "MenuWasRun");
        }

        public void RunSearch()
        {
            // Saved under the key that LoadSearchModelFromDB reads, with the same tag.
            TorteZaDatabase.AddItem(new DBCacheItem("cik-searchmodel",
                JsonConvert.SerializeObject(this.Model), "dct", 2147483646, false));

            // Set after serialization, so the cached copy keeps the earlier flag value.
            this.Model.IsFirstLoad = true;

            Navigation.NavigateTo(
                SearchResultScreenViewModel.getScreen(this.Model),
                this.GetType(), null);

            // Sent after the navigation call, with an empty StringBuilder as payload.
            Xamarin.Forms.MessagingCenter.Send(this, "SearchResultWasRun", new System.Text.StringBuilder());
        }

        public void RunWantHere()
        {
            Navigation.NavigateTo(WantHereScreenViewModel.getScreen(), this.GetType(), null);
        }

        /// <summary>
        /// Selects country, region and city from the current user's ids; with no current user
        /// nothing changes. Each selection resets the lists below it, so the region and city names
        /// are looked up only after their lists were rebuilt. A name that is not found leaves that
        /// level as the step before left it.
        /// </summary>
        public void SelectBaseLocation()
        {
            JObject me = UserDAL.CurrentUser;
            if (me == null)
                return;

            UserV1 CurrentUser = new UserV1(me);

            string country = GeoHelper.GetCountryNameById(CurrentUser.CountryId);
            string region = GeoHelper.GetRegionNameById(CurrentUser.RegionId);
            string city = GeoHelper.GetCityNameById(CurrentUser.CityId);

            if (Model == null)
                LoadSearchModelFromDB(loadLocation: false);

            if (Model != null && this.CountrySelector != null)
            {
                int index = -1;
                index = CountrySelector.IndexOf(country);
                if (index > -1)
                    SelectedCountryIndex = index;

                index = RegionSelector.IndexOf(region);
                if (index > -1)
                    SelectedRegionIndex = index;

                index = CitySelector.IndexOf(city);
                if (index > -1)
                    SelectedCityIndex = index;
            }
        }

        /// <summary>
        /// Both flags derive from SelectedGender, so both are raised.
        /// </summary>
        public void SetFemale()
        {
            this.Model.SelectedGender = 2;

            OnPropertyChanged("IsShowMale");
            OnPropertyChanged("IsShowFemale");
        }

        /// <summary>
        /// Stores 1 and raises both derived flags, as SetFemale does.
        /// </summary>
        public void SetMale()
        {
            this.Model.SelectedGender = 1;

            OnPropertyChanged("IsShowMale");
            OnPropertyChanged("IsShowFemale");
        }

        private void SelectLocation()
        {
            // Taps made while the menu animation runs are ignored.
            if (MenuViewModel2.IsAnimationInProgress)
                return;

            Navigation.MySelectLocation(this);
        }
    }
}
