/*
 * Favorite identified by a web id only, serialized under the property name WebId.
 */
using System.Runtime.Serialization;

namespace LanvoRa.TrafficCams.Backend.Models
{
    [DataContract]
    public sealed class Favorite
    {
        [DataMember]
        public string WebId { get; set; }

        public Favorite(string webId)
        {
            WebId = webId;
        }
    }
}
