/*
 * Trial status result: one flag read from key a, plus an Error slot left out of serialization.
 */
using System;
using System.Runtime.Serialization;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public class TrialInfo : IErrorInfo
    {
        [DataMember(Name = "a")]
        public bool IsTrialActive { get; set; }

        [IgnoreDataMember]
        public Exception Error { get; set; }
    }
}
