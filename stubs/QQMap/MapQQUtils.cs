// Stand-in for the Tencent (QQ) map reverse geocoding as the handlers call it (MapQQUtils): asks the
// map stand-in (QQMapService.ReverseGeocoder) and answers the address of the known place at that
// position, "" when there is none or the position is not a number pair.
using System.Globalization;
using Newtonsoft.Json.Linq;
using Stubs.QQMap;

namespace Bralera.Messages
{
    public static class MapQQUtils
    {
        public static string GetAddressByLngLat(string lng, string lat)
        {
            if (!double.TryParse(lng, NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                || !double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                return "";
            return (string)JObject.Parse(QQMapService.ReverseGeocoder(y, x))["result"]?["address"] ?? "";
        }
    }
}
