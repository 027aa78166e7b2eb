/*
 * Holds the app's shared search filter: age range, gender, online and photo flags, and a country,
 * region and city chosen by id. One instance lives in a static field, created lazily from the
 * current user's profile or replaced through SetModel or Load. The selector lists are name lists
 * built from GeoHelper for the selected ids and cached. They are not rebuilt when an id changes,
 * so after changing a country or region a caller assigns null to the dependent selector to rebuild
 * it. GeoHelper converts names to ids and ids to names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TorteZa.DAL;
using TorteZa.Global.Location;

namespace TorteZa.Models
{
    public class SearchModel
    {
        /// <summary>
        /// Shown as the first city choice and stands for city id 0; GetSelectedCity and
        /// SetSelectedCityId map between the two.
        /// </summary>
        private const string AnyCityCaption = "Любой город";

        private ObservableCollection<string> _citySelector;
        private ObservableCollection<string> _countrySelector;
        private List<string> _genderSelector;
        private ObservableCollection<string> _regionSelector;
        /// <summary>
        /// The shared instance returned by GetModel; SetModel and Load overwrite it.
        /// </summary>
        private static SearchModel single;

        public bool IsFirstLoad = true;

        private SearchModel() { }

        private SearchModel(JObject user)
        {
            // Without a current user, the ages stay 0, gender is 1, and the ids come from the
            // three named locals.
            if (user == null)
            {
                this.AgeFrom = 0;
                this.AgeTo = 0;
                this.SelectedGender = 1;
                var russia = 347;
                var tatarstan = 3073;
                var kazan = 37774;

                this.SelectedCountryId = russia;
                this.SelectedRegionId = tatarstan;
                this.SelectedCityId = kazan;
                return;
            }
            // The age window is the user's age plus and minus 10, clamped to 16..100; age 20 gives
            // 16..30, age 95 gives 85..100.
            this.AgeFrom = System.Math.Max(16, (int)user["Age"] - 10);
            this.AgeTo = System.Math.Min(100, (int)user["Age"] + 10);
            // Maps gender 1 to 2 and 2 to 1.
            this.SelectedGender = 3 - (int)user["Gender"];
            // Location holds three underscore-separated ids in country, region, city order, e.g.
            // "1_2_3"; fewer parts throw IndexOutOfRangeException, and non-numeric parts throw
            // FormatException.
            string[] loc = ((string)user["Location"]).Split('_');
            this.SelectedCountryId = int.Parse(loc[0]);
            this.SelectedRegionId = int.Parse(loc[1]);
            this.SelectedCityId = int.Parse(loc[2]);
        }

        public int SelectedCityId { get; set; }

        public int SelectedCountryId { get; set; }

        public int SelectedGender { get; set; }

        public int SelectedRegionId { get; set; }

        public int AgeFrom { get; set; }

        public int AgeTo { get; set; }

        public ObservableCollection<string> CitySelector
        {
            get
            {
                if (this._citySelector == null)
                {
                    // Built once from the region selected at the first read, with the any-city
                    // caption at index 0, so each position is one higher than the matching city's
                    // position in the region's list.
                    List<string> source = (from x in GeoHelper.GetRegionById(this.SelectedRegionId).Cities
                                           select x.Name).ToList<string>();
                    source.Insert(0, AnyCityCaption);
                    this._citySelector = new ObservableCollection<string>(source);
                }
                return this._citySelector;
            }
            set
            {
                // Assigning null rebuilds the list from the current SelectedRegionId; any other
                // value replaces the cache as is.
                if (value == null)
                {
                    this._citySelector = new ObservableCollection<string>();
                    Region regionById = GeoHelper.GetRegionById(this.SelectedRegionId);
                    this._citySelector.Add(AnyCityCaption);
                    foreach (City city in regionById.Cities)
                    {
                        this._citySelector.Add(city.Name);
                    }
                }
                else
                {
                    this._citySelector = value;
                }
            }
        }

        public ObservableCollection<string> CountrySelector
        {
            get
            {
                if (this._countrySelector == null)
                {
                    this._countrySelector = new ObservableCollection<string>(GeoHelper.Countries);
                }
                return this._countrySelector;
            }
            set
            {
                this._countrySelector = value;
            }
        }

        public List<string> GenderSelector
        {
            get
            {
                if (this._genderSelector == null)
                {
                    this._genderSelector = new List<string> { "Мужчину", "Женщину" };
                }
                return this._genderSelector;
            }
        }

        public bool IsOnlineOnly { get; set; }

        public bool IsOnlyWithPhoto { get; set; }

        public ObservableCollection<string> RegionSelector
        {
            get
            {
                if (this._regionSelector == null)
                {
                    // Unlike the city list, this one has no any-entry, so positions match the
                    // country's regions directly.
                    this._regionSelector = new ObservableCollection<string>(from x in GeoHelper.GetCountryById(this.SelectedCountryId).Regions
                                                                            select x.Name);
                }
                return this._regionSelector;
            }
            set
            {
                if (value == null)
                {
                    this._regionSelector = new ObservableCollection<string>();
                    foreach (Region region in GeoHelper.GetCountryById(this.SelectedCountryId).Regions)
                    {
                        this._regionSelector.Add(region.Name);
                    }
                }
                else
                {
                    this._regionSelector = value;
                }
            }
        }

        public string GetSelectedCity()
        {
            if (this.SelectedCityId == 0)
            {
                return AnyCityCaption;
            }
            return GeoHelper.GetCityNameById(this.SelectedCityId);
        }

        public string GetSelectedCountry()
        {
            return GeoHelper.GetCountryNameById(this.SelectedCountryId);
        }

        public string GetSelectedRegion()
        {
            return GeoHelper.GetRegionNameById(this.SelectedRegionId);
        }

        public bool SetSelectedCityId(string cityName)
        {
            // Returns true only when the id changes; the any-city caption maps to 0.
            int num = (cityName == AnyCityCaption) ? 0 : GeoHelper.GetCityIdByName(cityName);
            if (num != this.SelectedCityId)
            {
                this.SelectedCityId = num;
                return true;
            }
            return false;
        }

        public bool SetSelectedCountryId(string countryName)
        {
            int num = GeoHelper.GetCountryIdByName(countryName);
            if (num != this.SelectedCountryId)
            {
                this.SelectedCountryId = num;
                return true;
            }
            return false;
        }

        public bool SetSelectedRegionId(string regionName)
        {
            int num = GeoHelper.GetRegionIdByName(regionName);
            if (num != this.SelectedRegionId)
            {
                this.SelectedRegionId = num;
                return true;
            }
            return false;
        }

        public static SearchModel GetModel()
        {
            // The model is built on the first call from whatever UserDAL.CurrentUser holds at that
            // moment. Later calls return that same instance even if the user changes, until
            // SetModel or Load replaces it.
            return single ?? (single = new SearchModel(UserDAL.CurrentUser));
        }

        public static void SetModel(SearchModel m)
        {
            single = m;
        }

        public static SearchModel Load(string o)
        {
            // Replaces the shared instance with the deserialized one before returning it.
            single = JsonConvert.DeserializeObject<SearchModel>(o);
            return single;
        }
    }
}
