/*
 * Builds process-wide lookup tables for a country, region and city hierarchy and answers id and
 * name queries against them. The static constructor loads the hierarchy once through
 * GeoInfo.InitGeoInfo. It then fills the static dictionaries on Country, Region and City in
 * InitDictionaries, copies the country names into Countries, and reorders the regions and cities
 * of one country in place. This order is required because CorrectSorting and every lookup read
 * those dictionaries. When a key is absent, each lookup returns the dictionary's first entry
 * instead of failing.
 */
using System.Linq;
using System.Collections.Generic;

namespace TorteZa.Global.Location
{
    public class GeoHelper
    {
        /// <summary>
        /// Holds the loaded hierarchy, which is read only while the dictionaries are being filled.
        /// </summary>
        private static readonly GeoInfo GeoInfoSingletone;

        public static List<string> Countries;

        static GeoHelper()
        {
            GeoInfoSingletone = GeoInfo.InitGeoInfo();
            InitDictionaries();
            // This is taken before CorrectSorting, so reordering regions and cities does not
            // change it, and it holds each distinct country name once.
            Countries = Country.NameToIdDictionary.Keys.ToList();
            CorrectSorting();
        }

        private static void CorrectSorting()
        {
            // If id 347 is missing, the lookup falls back to the first country. Whichever country
            // is returned must have at least two regions, or Regions[1] throws
            // ArgumentOutOfRangeException.
            var russia = GetCountryById(347);
            var moscow = russia.Regions[0];
            var mosregion = russia.Regions[1];
            // Sorting alone would bury the two captured regions alphabetically, so only the
            // others are sorted and the two are re-inserted at the top; inserting moscow last puts
            // it at index 0 and mosregion at index 1.
            russia.Regions = russia.Regions.Skip(2).OrderBy(x => x.Name).ToList();
            russia.Regions.Insert(0, mosregion);
            russia.Regions.Insert(0, moscow);
            // The first city of moscow keeps index 0 and the rest are sorted by name after it, the
            // same pattern used for the regions.
            var moscity = moscow.Cities[0];
            moscow.Cities = moscow.Cities.Skip(1).OrderBy(x => x.Name).ToList();
            moscow.Cities.Insert(0, moscity);
            var mosgorod = GetCityById(39828);
            // No city is skipped here: the whole list is sorted, and then the city found by id
            // 39828 is put in front (or the first city, if that id is missing).
            mosregion.Cities = mosregion.Cities.OrderBy(x => x.Name).ToList();
            mosregion.Cities.Insert(0, mosgorod);
        }

        public static City GetCityById(int id)
        {
            // Like every getter below, a missing key does not throw but returns the value of the
            // dictionary's first entry; an empty dictionary makes First throw
            // InvalidOperationException.
            return City.IdToLocationDictionary.ContainsKey(id) ?
                                                  City.IdToLocationDictionary[id] :
                                                  City.IdToLocationDictionary.First().Value;
        }

        public static int GetCityIdByName(string name)
        {
            return City.NameToIdDictionary.ContainsKey(name) ?
                                                  City.NameToIdDictionary[name] :
                                                  City.NameToIdDictionary.First().Value;
        }

        public static string GetCityNameById(int id)
        {
            return City.IdToNameDictionary.ContainsKey(id) ?
                                                  City.IdToNameDictionary[id] :
                                                  City.IdToNameDictionary.First().Value;
        }

        public static Country GetCountryById(int id)
        {
            return Country.IdToLocationDictionary.ContainsKey(id) ?
                                                  Country.IdToLocationDictionary[id] :
                                                  Country.IdToLocationDictionary.First().Value;
        }

        public static int GetCountryIdByName(string name)
        {
            return Country.NameToIdDictionary.ContainsKey(name) ?
                                                  Country.NameToIdDictionary[name] :
                                                  Country.NameToIdDictionary.First().Value;
        }

        public static string GetCountryNameById(int id)
        {
            return Country.IdToNameDictionary.ContainsKey(id) ?
                                                  Country.IdToNameDictionary[id] :
                                                  Country.IdToNameDictionary.First().Value;
        }

        public static Region GetRegionById(int id)
        {
            return Region.IdToLocationDictionary.ContainsKey(id) ?
                                                  Region.IdToLocationDictionary[id] :
                                                  Region.IdToLocationDictionary.First().Value;
        }

        public static int GetRegionIdByName(string name)
        {
            return Region.NameToIdDictionary.ContainsKey(name) ?
                                                  Region.NameToIdDictionary[name] :
                                                  Region.NameToIdDictionary.First().Value;
        }

        public static string GetRegionNameById(int id)
        {
            return Region.IdToNameDictionary.ContainsKey(id) ?
                                                  Region.IdToNameDictionary[id] :
                                                  Region.IdToNameDictionary.First().Value;
        }

        public static List<string> GetAllCities()
        {
            // Names are dictionary keys, so a name shared by several cities appears once, and the
            // result is a new list sorted with the default string comparer.
            return City.NameToIdDictionary.Keys.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// This method is public, but a repeated call adds nothing because every insert is guarded
        /// by ContainsKey.
        /// </summary>
        public static void InitDictionaries()
        {
            foreach (var country in GeoInfoSingletone.Countries)
            {
                // For each key the first occurrence wins: a repeated name keeps the id of the
                // first item that had it, and a repeated id keeps the first object and name.
                if (!Country.IdToLocationDictionary.ContainsKey(country.Id))
                {
                    Country.IdToLocationDictionary.Add(country.Id, country);
                }
                if (!Country.NameToIdDictionary.ContainsKey(country.Name))
                {
                    Country.NameToIdDictionary.Add(country.Name, country.Id);
                }
                if (!Country.IdToNameDictionary.ContainsKey(country.Id))
                {
                    Country.IdToNameDictionary.Add(country.Id, country.Name);
                }
                foreach (var reg in country.Regions)
                {
                    if (!Region.IdToLocationDictionary.ContainsKey(reg.Id))
                    {
                        Region.IdToLocationDictionary.Add(reg.Id, reg);
                    }
                    if (!Region.NameToIdDictionary.ContainsKey(reg.Name))
                    {
                        Region.NameToIdDictionary.Add(reg.Name, reg.Id);
                    }
                    if (!Region.IdToNameDictionary.ContainsKey(reg.Id))
                    {
                        Region.IdToNameDictionary.Add(reg.Id, reg.Name);
                    }
                    foreach (var cit in reg.Cities)
                    {
                        // City tables span all regions and countries, so cities with the same name
                        // in different regions all resolve to whichever was visited first.
                        if (!City.IdToLocationDictionary.ContainsKey(cit.Id))
                        {
                            City.IdToLocationDictionary.Add(cit.Id, cit);
                        }
                        if (!City.NameToIdDictionary.ContainsKey(cit.Name))
                        {
                            City.NameToIdDictionary.Add(cit.Name, cit.Id);
                        }
                        if (!City.IdToNameDictionary.ContainsKey(cit.Id))
                        {
                            City.IdToNameDictionary.Add(cit.Id, cit.Name);
                        }
                    }
                }
            }
        }
    }
}
