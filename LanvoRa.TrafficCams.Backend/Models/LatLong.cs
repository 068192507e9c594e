/*
 * Value type for a latitude/longitude pair with exact value equality and a culture-invariant text
 * form.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public struct LatLong
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        public LatLong(double latitude, double longitude) : this()
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public static bool operator== (LatLong a, LatLong b)
        {
            // Uses exact double comparison, so a pair holding NaN never compares equal, even to
            // itself.
            return a.Latitude == b.Latitude && a.Longitude == b.Longitude;
        }

        public static bool operator!= (LatLong a, LatLong b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is LatLong && (LatLong)obj == this;
        }

        public override int GetHashCode()
        {
            // Equal pairs give equal hashes; swapped coordinates also collide, since XOR is
            // symmetric.
            return Latitude.GetHashCode() ^ Longitude.GetHashCode();
        }

        public override string ToString()
        {
            // Always uses a dot decimal whatever the current culture, for example (37.5, -122.25).
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", Latitude, Longitude);
        }
    }
}
