// Stand-in for the Tencent map geocoding service: records each question; with no map data here
// every point is answered with no address (what the service answers for a point it cannot place).
using System.Collections.Generic;

namespace Bralera.Messages
{
    public static class MapQQUtils
    {
        /// <summary>The points asked about, in order: "lng,lat".</summary>
        public static readonly List<string> Calls = new List<string>();

        public static string GetAddressByLngLat(string lng, string lat)
        {
            lock (Calls)
                Calls.Add(lng + "," + lat);
            return "";
        }
    }
}
