/*
 * Query for cameras by their web ids, which ServerBackend forwards to GetCamerasById.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;
using System.Collections.Generic;

namespace LanvoRa.TrafficCams.Backend.Backend.ServerQueries
{
    public sealed class CamerasByIdServerQuery : QueryStep<CamerasInfo>
    {
        public IEnumerable<string> WebIds { get; private set; }

        public CamerasByIdServerQuery(IEnumerable<string> webIds)
        {
            // Copies the ids at construction, so later changes to the caller's sequence are not
            // seen.
            WebIds = new List<string>(webIds);
        }
    }
}
