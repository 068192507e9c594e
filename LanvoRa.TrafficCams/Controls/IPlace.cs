using System.Device.Location;

namespace LanvoRa.TrafficCams.Controls
{
    /// <summary>
    /// A place that MapPushpinLayer shows as a pushpin.
    /// </summary>
    public interface IPlace
    {
        GeoCoordinate Location { get; }
        bool IsDisabled { get; }
    }
}
