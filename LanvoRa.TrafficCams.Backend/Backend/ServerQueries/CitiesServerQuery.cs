/*
 * Parameterless query answered by dataAccessService.GetCities with a CitiesInfo.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.ServerQueries
{
    public class CitiesServerQuery : QueryStep<CitiesInfo>
    {

    }
}
