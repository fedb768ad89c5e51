// Stand-in for the map service's reverse geocoding (Tencent/QQ maps): answers from the places
// registered in Places instead of the network, and records every position asked about.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Bralera.Messages
{
    public static class MapQQUtils
    {
        /// <summary>A known place: its position and the address the service gives for it.</summary>
        public class Place
        {
            public double Lng;
            public double Lat;
            public string Address;
        }

        /// <summary>How far from a known place a position still gets its address, in metres.</summary>
        public const double Radius = 200;

        public static readonly List<Place> Places = new List<Place>();
        /// <summary>The positions asked about, as "lng,lat".</summary>
        public static readonly List<string> Calls = new List<string>();

        /// <summary>The address of the nearest known place within Radius; "" when there is none
        /// or the position is not a number pair.</summary>
        public static string GetAddressByLngLat(string lng, string lat)
        {
            lock (Calls)
                Calls.Add(lng + "," + lat);
            if (!double.TryParse(lng, NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                || !double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                return "";
            var nearest = Places.Select(p => new { p.Address, Distance = Distance(y, x, p.Lat, p.Lng) })
                .Where(p => p.Distance <= Radius).OrderBy(p => p.Distance).FirstOrDefault();
            return nearest == null ? "" : nearest.Address;
        }

        static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin((rad(lat1) - rad(lat2)) / 2), 2)
                + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin((rad(lng1) - rad(lng2)) / 2), 2);
            return 2 * 6378137 * Math.Asin(Math.Sqrt(a));
        }
    }
}
