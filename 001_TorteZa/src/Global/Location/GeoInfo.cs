/*
 * Holds a public, writable list of Country values in GeoInfo.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorteZa.Global.Location
{
    public partial class GeoInfo
    {
        /// <summary>
        /// Declared without an initializer, so the list is null by default.
        /// </summary>
        public List<Country> Countries;


    }
}
