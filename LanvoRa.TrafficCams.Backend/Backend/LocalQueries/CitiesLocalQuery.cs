/*
 * Carries no data; ServerBackend answers it with the CitiesInfo read from local persistence.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.LocalQueries
{
    public class CitiesLocalQuery : QueryStep<CitiesInfo>
    {

    }
}
