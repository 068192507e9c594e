/*
 * Gives the interval between camera distance updates as a fixed value.
 */
using System.Net.NetworkInformation;
using System.Windows;
using LanvoRa.TrafficCams.Backend.Services.Timing;

namespace LanvoRa.TrafficCams.Services.Timing
{
    public class CameraDistanceTimeService : ICameraDistanceTimeService
    {
        #region ICameraDistanceTimeService Members
        public double GetTimeBetweenCameraDistanceUpdates()
        {           
            // Returns the same 30.0 on every call.
            return 30.0;
        }
        #endregion
    }
}
