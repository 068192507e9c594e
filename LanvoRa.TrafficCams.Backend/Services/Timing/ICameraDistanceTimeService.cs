/*
 * Supplies the interval between camera distance updates as a double.
 */
namespace LanvoRa.TrafficCams.Backend.Services.Timing
{
    public interface ICameraDistanceTimeService
    {
        double GetTimeBetweenCameraDistanceUpdates();
    }
}
