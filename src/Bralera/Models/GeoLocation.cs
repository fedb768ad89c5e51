namespace Bralera.Models
{
    /// <summary>A point on the map (degrees).</summary>
    public struct GeoLocation
    {
        public double lng;
        public double lat;
    }
}
