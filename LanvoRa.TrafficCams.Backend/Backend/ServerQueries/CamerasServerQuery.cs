/*
 * Query for cameras within RadiusInMiles of Location; ServerBackend passes both values unchanged
 * to GetCameras.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.ServerQueries
{
    public sealed class CamerasServerQuery : QueryStep<CamerasInfo>
    {
        public LatLong Location { get; private set; }

        /// <summary>
        /// Stored as given; no range check is made here, so zero or negative values pass through.
        /// </summary>
        public int RadiusInMiles { get; private set; }

        public CamerasServerQuery(LatLong location, int radiusInMiles)
        {
            Location = location;
            RadiusInMiles = radiusInMiles;
        }
    }
}
