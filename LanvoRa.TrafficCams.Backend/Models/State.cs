/*
 * State record with a code and a name, serialized under the one-letter keys c and n and carried in
 * StatesInfo.
 */
using System.Runtime.Serialization;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public sealed class State
    {
        [DataMember(Name = "c")]
        public string Code { get; set; }

        [DataMember(Name = "n")]
        public string Name { get; set; }

        public State(string code, string name)
        {
            Code = code;
            Name = name;
        }
    }
}
