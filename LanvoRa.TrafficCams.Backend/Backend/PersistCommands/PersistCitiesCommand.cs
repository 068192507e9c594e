/*
 * Wraps a CitiesInfo for ServerBackend to pass to PersistCities; the private setter keeps it fixed
 * after construction.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.PersistCommands
{
    public sealed class PersistCitiesCommand : CommandStep
    {
        public CitiesInfo CitiesInfo { get; private set; }

        public PersistCitiesCommand(CitiesInfo citiesInfo)
        {
            CitiesInfo = citiesInfo;
        }
    }
}
