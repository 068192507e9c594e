/*
 * Three states of the location source, reported through ILocationService.Status.
 */
namespace LanvoRa.TrafficCams.Backend.Services.Location
{
    public enum LocationStatus
    {
        Initializing,
        NoData,
        Ready
    }
}
