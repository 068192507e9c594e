using System.Windows;

namespace LanvoRa.TrafficCams
{
    /// <summary>
    /// A page whose whole content App can replace, as it does once the application has expired.
    /// </summary>
    public interface IMutablePage
    {
        UIElement MutableContent { get; set; }
    }
}
