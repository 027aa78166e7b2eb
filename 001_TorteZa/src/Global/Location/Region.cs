using System.Collections.Generic;

namespace TorteZa.Global.Location
{
    /// <summary>
    /// A region of a country. The static lookups are filled by GeoHelper.InitDictionaries.
    /// </summary>
    public class Region
    {
        public static Dictionary<int, Region> IdToLocationDictionary = new Dictionary<int, Region>();
        public static Dictionary<int, string> IdToNameDictionary = new Dictionary<int, string>();
        public static Dictionary<string, int> NameToIdDictionary = new Dictionary<string, int>();

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Mutable: GeoHelper re-sorts the capital regions' cities and pins one at the top.
        /// </summary>
        public List<City> Cities { get; set; }
    }
}
