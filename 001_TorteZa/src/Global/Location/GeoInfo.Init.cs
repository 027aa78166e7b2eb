using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace TorteZa.Global.Location
{
    public partial class GeoInfo
    {
        /// <summary>
        /// Builds the country → region → city tree from the embedded geo.json, which the server
        /// reads too, so both use the same ids.
        /// </summary>
        public static GeoInfo InitGeoInfo()
        {
            using (var stream = typeof(GeoInfo).Assembly.GetManifestResourceStream("TorteZa.Global.Location.geo.json"))
            using (var reader = new StreamReader(stream))
            {
                return new GeoInfo { Countries = JsonConvert.DeserializeObject<List<Country>>(reader.ReadToEnd()) };
            }
        }
    }
}
