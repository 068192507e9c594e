/*
 * Parameterless query answered by dataAccessService.GetAuthentication with an AuthenticationInfo.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.ServerQueries
{
    public sealed class AuthenticationServerQuery : QueryStep<AuthenticationInfo>
    {

    }
}
