using System.Collections.Generic;

namespace TorteZa.Global.Location
{
    /// <summary>
    /// A country of the geo tree read from geo.json. The static lookups are filled by
    /// GeoHelper.InitDictionaries.
    /// </summary>
    public class Country
    {
        public static Dictionary<int, Country> IdToLocationDictionary = new Dictionary<int, Country>();
        public static Dictionary<int, string> IdToNameDictionary = new Dictionary<int, string>();
        public static Dictionary<string, int> NameToIdDictionary = new Dictionary<string, int>();

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Mutable: GeoHelper re-sorts Russia's regions and inserts the capital ones at the top.
        /// </summary>
        public List<Region> Regions { get; set; }
    }
}
