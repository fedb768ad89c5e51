// Stand-in for Tencent Map's reverse geocoding (coordinates to address): answers from the places
// it knows (Places, which a test fills), records every question in Calls.
using System.Collections.Generic;

namespace Bralera.Messages
{
    public static class MapQQUtils
    {
        /// <summary>Address by "lng,lat" as the caller writes them.</summary>
        public static readonly Dictionary<string, string> Places = new Dictionary<string, string>();
        public static readonly List<string> Calls = new List<string>();

        /// <summary>The address at the point; "" where the map knows none.</summary>
        public static string GetAddressByLngLat(string lng, string lat)
        {
            lock (Calls)
            {
                Calls.Add(lng + "," + lat);
                return Places.TryGetValue(lng + "," + lat, out var address) ? address : "";
            }
        }
    }
}
