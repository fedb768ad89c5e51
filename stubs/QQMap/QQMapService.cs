// Stand-in for the Tencent (QQ) map web service: address geocoding (geocoder/v1?address=) and
// reverse geocoding (geocoder/v1?location=). It knows the places added with AddPlace and those
// listed in stubs/data/places.txt (EntryFile) — its map data — and answers the service's JSON:
// status 0 with the result, or 347 when nothing matches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs.QQMap
{
    public static class QQMapService
    {
        private class Place
        {
            public string Address, Province, City, District;
            public double Lng, Lat;
        }

        private static readonly List<Place> Places = new List<Place>();

        /// <summary>A line: address, lng, lat, province, city, district.</summary>
        private static readonly EntryFile<Place> PlaceFile = new EntryFile<Place>("places.txt", 6, f =>
        {
            AddPlace(f[0], double.Parse(f[1], CultureInfo.InvariantCulture), double.Parse(f[2], CultureInfo.InvariantCulture), f[3], f[4], f[5]);
            return Places[Places.Count - 1];
        }, p => Places.Remove(p));

        public static void AddPlace(string address, double lng, double lat, string province, string city, string district)
        {
            lock (Places)
                Places.Add(new Place { Address = address, Lng = lng, Lat = lat, Province = province, City = city, District = district });
        }

        /// <summary>The location of the best known place named in the address.</summary>
        public static string Geocoder(string address, string region)
        {
            Place place;
            lock (Places)
            {
                PlaceFile.Refresh();
                place = Places.Where(p => !string.IsNullOrEmpty(address) && address.Contains(p.Address))
                    .OrderByDescending(p => p.Address.Length).FirstOrDefault();
            }
            if (place == null)
                return NoResult();
            return new JObject
            {
                ["status"] = 0, ["message"] = "query ok",
                ["result"] = new JObject
                {
                    ["title"] = place.Address,
                    ["location"] = new JObject { ["lng"] = place.Lng, ["lat"] = place.Lat },
                    ["address_components"] = Components(place)
                }
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>The province, city and district of the known place at the location (within about 100 m).</summary>
        public static string ReverseGeocoder(double lat, double lng)
        {
            Place place;
            lock (Places)
            {
                PlaceFile.Refresh();
                place = Places.Where(p => Math.Abs(p.Lat - lat) < 0.001 && Math.Abs(p.Lng - lng) < 0.001)
                    .OrderBy(p => Math.Abs(p.Lat - lat) + Math.Abs(p.Lng - lng)).FirstOrDefault();
            }
            if (place == null)
                return NoResult();
            return new JObject
            {
                ["status"] = 0, ["message"] = "query ok",
                ["result"] = new JObject { ["address"] = place.Address, ["address_component"] = Components(place) }
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static JObject Components(Place p)
        {
            return new JObject { ["province"] = p.Province, ["city"] = p.City, ["district"] = p.District };
        }

        private static string NoResult()
        {
            return new JObject { ["status"] = 347, ["message"] = "查询无结果" }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
