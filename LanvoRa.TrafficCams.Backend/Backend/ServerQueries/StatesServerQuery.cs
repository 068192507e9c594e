/*
 * Parameterless query answered by dataAccessService.GetStates with a StatesInfo.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.ServerQueries
{
    public class StatesServerQuery : QueryStep<StatesInfo>
    {

    }
}
