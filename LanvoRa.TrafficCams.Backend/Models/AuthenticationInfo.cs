/*
 * Authentication result whose four named members come from a data contract. It adds a local
 * ExpirationDate, set ten minutes after creation or deserialization, and an Error slot from
 * IErrorInfo.
 */
using System;
using System.Runtime.Serialization;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public class AuthenticationInfo : IErrorInfo
    {
        private static TimeSpan authenticationExpirationInterval = TimeSpan.FromMinutes(10);

        [DataMember(Name = "system")]
        public string System { get; set; }

        [DataMember(Name = "pubToken")]
        public string PubToken { get; set; }

        [DataMember(Name = "thumbnailUrlTemplate")]
        public string ThumbnailUrlTemplate { get; set; }

        [DataMember(Name = "imageUrlTemplate")]
        public string ImageUrlTemplate { get; set; }

        /// <summary>
        /// Not a data member, so it is never read from the payload; InitializeExpirationDate fills
        /// it instead.
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        public Exception Error { get; set; }

        public AuthenticationInfo()
        {
            InitializeExpirationDate(default(StreamingContext));
        }

        /// <summary>
        /// The data contract serializer skips constructors, so this callback gives deserialized
        /// instances their expiry. For example, an instance deserialized at 12:00 local time
        /// expires at 12:10.
        /// </summary>
        [OnDeserialized]
        public void InitializeExpirationDate(StreamingContext context)
        {
            ExpirationDate = DateTime.Now + authenticationExpirationInterval;
        }
    }
}
