/*
 * Camera record serialized with one-letter member names. Its location travels as a two-element
 * latitude/longitude array that maps onto the LatLong Location, and CityCode stays out of the
 * payload.
 */
using System.Runtime.Serialization;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public sealed class Camera
    {
        [DataMember(Name = "w")]
        public string WebId { get; set; }

        [DataMember(Name = "n")]
        public string Name { get; set; }

        [DataMember(Name = "o")]
        public string Orientation { get; set; }

        [DataMember(Name = "d")]
        public bool IsDisabled { get; set; }

        [DataMember(Name = "r")]
        public int RefreshRate { get; set; }

        /// <summary>
        /// Excluded from serialization, so a deserialized camera keeps CityCode null until code
        /// assigns it.
        /// </summary>
        [IgnoreDataMember]
        public string CityCode { get; set; }

        [DataMember(Name = "p")]
        public string Provider { get; set; }

        /// <summary>
        /// The getter builds a new array on each read, so (47.6, -122.3) gives [47.6, -122.3]. The
        /// setter accepts only length 2 and otherwise leaves Location unchanged, which for a
        /// freshly deserialized camera is (0, 0).
        /// </summary>
        [DataMember(Name = "l")]
        public double[] SerializedLocation
        {
            get
            {
                return new double[] { Location.Latitude, Location.Longitude };
            }
            set
            {
                if (value.Length == 2)
                {
                    Location = new LatLong(value[0], value[1]);
                }
            }
        }

        [IgnoreDataMember]
        public LatLong Location { get; set; }

        public Camera(string webId, string name, string orientation, bool isDisabled, int refreshRate, string cityCode, string provider, LatLong location)
        {
            WebId = webId;
            Name = name;
            Orientation = orientation;
            IsDisabled = isDisabled;
            RefreshRate = refreshRate;
            CityCode = cityCode;
            Provider = provider;
            Location = location;
        }
    }
}
