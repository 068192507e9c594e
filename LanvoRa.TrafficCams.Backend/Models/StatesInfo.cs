/*
 * States list result with a seven-day expiry and an error slot.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public class StatesInfo : IErrorInfo
    {
        private static TimeSpan statesExpirationInterval = TimeSpan.FromDays(7);

        private State[] _states;
        [DataMember]
        public IEnumerable<State> States
        {
            get { return _states; }
            // Snapshots the sequence into an array; null stays null, so States may be null.
            set { _states = value == null ? null : value.ToArray(); }
        }

        [DataMember]
        public DateTime ExpirationDate { get; set; }

        [IgnoreDataMember]
        public Exception Error { get; set; }

        public StatesInfo()
        {
            InitializeExpirationDate(default(StreamingContext));
        }

        /// <summary>
        /// Runs before members are read, so a serialized ExpirationDate overwrites this value; now
        /// plus seven days remains only when the payload lacks it.
        /// </summary>
        [OnDeserializing]
        public void InitializeExpirationDate(StreamingContext context)
        {
            ExpirationDate = DateTime.Now + statesExpirationInterval;
        }
    }
}
