using System.Collections.Generic;

namespace TorteZa.Global.Location
{
    /// <summary>
    /// A city of a region. The static lookups are filled by GeoHelper.InitDictionaries; a name
    /// shared by two cities maps to the first one only.
    /// </summary>
    public class City
    {
        public static Dictionary<int, City> IdToLocationDictionary = new Dictionary<int, City>();
        public static Dictionary<int, string> IdToNameDictionary = new Dictionary<int, string>();
        public static Dictionary<string, int> NameToIdDictionary = new Dictionary<string, int>();

        public int Id { get; set; }

        public string Name { get; set; }
    }
}
