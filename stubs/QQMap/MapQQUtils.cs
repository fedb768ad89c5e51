// Stand-in for the Tencent (QQ) map reverse geocoding as the handlers call it (MapQQUtils): asks the
// map stand-in (QQMapService.ReverseGeocoder) and answers the address of the known place at that
// position, "" when there is none or the position is not a number pair. Every question is recorded.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Stubs.QQMap;

namespace Bralera.Messages
{
    public static class MapQQUtils
    {
        /// <summary>The positions asked about, as "lng,lat".</summary>
        public static readonly List<string> Calls = new List<string>();

        public static string GetAddressByLngLat(string lng, string lat)
        {
            lock (Calls)
                Calls.Add(lng + "," + lat);
            if (!double.TryParse(lng, NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                || !double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                return "";
            return (string)JObject.Parse(QQMapService.ReverseGeocoder(y, x))["result"]?["address"] ?? "";
        }
    }
}
