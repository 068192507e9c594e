/*
 * Query carrying a phone id that ServerBackend forwards to GetTrialInfo; the id is stored as
 * given, including null.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.ServerQueries
{
    public sealed class TrialServerQuery : QueryStep<TrialInfo>
    {
        public string PhoneId { get; private set; }

        public TrialServerQuery(string phoneId)
        {
            PhoneId = phoneId;
        }
    }
}
