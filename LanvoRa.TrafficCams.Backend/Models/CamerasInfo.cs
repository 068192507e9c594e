/*
 * Camera list result with a ten-minute expiry and an error slot.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public class CamerasInfo : IErrorInfo
    {
        private static TimeSpan camerasExpirationInterval = TimeSpan.FromMinutes(10);

        private Camera[] _cameras;
        [DataMember]
        public IEnumerable<Camera> Cameras
        {
            get { return _cameras; }
            // Snapshots the sequence into an array; null stays null, so readers of Cameras must
            // allow for null.
            set { _cameras = value == null ? null : value.ToArray(); }
        }

        [DataMember]
        public DateTime ExpirationDate { get; set; }

        [IgnoreDataMember]
        public Exception Error { get; set; }

        public CamerasInfo()
        {
            InitializeExpirationDate(default(StreamingContext));
        }

        /// <summary>
        /// Runs after members are read, so any ExpirationDate in the payload is replaced by now
        /// plus ten minutes.
        /// </summary>
        [OnDeserialized]
        public void InitializeExpirationDate(StreamingContext context)
        {
            ExpirationDate = DateTime.Now + camerasExpirationInterval;
        }
    }
}
