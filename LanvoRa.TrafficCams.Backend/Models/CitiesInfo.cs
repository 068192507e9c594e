/*
 * Cities list result with a one-day expiry and an error slot.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public class CitiesInfo : IErrorInfo
    {
        private static TimeSpan citiesExpirationInterval = TimeSpan.FromDays(1);

        private City[] _cities;
        [DataMember]
        public IEnumerable<City> Cities
        {
            get { return _cities; }
            // Snapshots the sequence into an array; null stays null, so Cities may be null.
            set { _cities = value == null ? null : value.ToArray(); }
        }

        [DataMember]
        public DateTime ExpirationDate { get; set; }

        [IgnoreDataMember]
        public Exception Error { get; set; }

        public CitiesInfo()
        {
            InitializeExpirationDate(default(StreamingContext));
        }

        /// <summary>
        /// Runs before members are read, so a serialized ExpirationDate overwrites this value; now
        /// plus one day remains only when the payload lacks it.
        /// </summary>
        [OnDeserializing]
        public void InitializeExpirationDate(StreamingContext context)
        {
            ExpirationDate = DateTime.Now + citiesExpirationInterval;
        }
    }
}
