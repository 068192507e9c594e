/*
 * City record serialized with one-letter names. Like Camera, it maps a two-element array onto
 * Location, and it adds a display name and an alert that marks the city disabled.
 */
using System.Runtime.Serialization;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public sealed class City
    {
        [DataMember(Name = "c")]
        public string Code { get; set; }

        [DataMember(Name = "n")]
        public string Name { get; set; }

        [DataMember(Name = "s")]
        public string StateCode { get; set; }

        public string FullName
        {
            get
            {
                // For example, Name "Austin" and StateCode "TX" give "Austin, TX"; a null part
                // becomes empty text.
                return Name + ", " + StateCode;
            }
        }

        [DataMember(Name = "l")]
        public double[] SerializedLocation
        {
            get
            {
                return new double[] { Location.Latitude, Location.Longitude };
            }
            set
            {
                // Arrays of any other length leave Location unchanged, which is (0, 0) on a fresh
                // deserialized city.
                if (value.Length == 2)
                {
                    Location = new LatLong(value[0], value[1]);
                }
            }
        }

        [IgnoreDataMember]
        public LatLong Location { get; set; }

        [DataMember(Name = "a")]
        public string Alert { get; set; }

        [DataMember(Name = "d")]
        public bool IsDisabled { get; set; }

        public City(string code, string name, string stateCode, string alert, LatLong location)
        {
            Code = code;
            Name = name;
            StateCode = stateCode;
            Alert = alert;
            Location = location;

            // Derived only in this constructor; a deserialized city takes IsDisabled from "d"
            // regardless of Alert.
            IsDisabled = !string.IsNullOrEmpty(alert);
        }
    }
}
