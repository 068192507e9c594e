using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using LanvoRa.TrafficCams.Backend.Services.Timing;

namespace LanvoRa.TrafficCams.Services.Timing
{
    public class CameraDistanceTimeService : ICameraDistanceTimeService
    {
        #region ICameraDistanceTimeService Members
        public double GetTimeBetweenCameraDistanceUpdates()
        {           
            return 30.0;
        }
        #endregion
    }
}
