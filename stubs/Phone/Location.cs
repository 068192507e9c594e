/*
 * Stand-in for the phone's System.Device.Location: a coordinate, and a watcher for the GPS, which is
 * a device and is not rebuilt here. Started, the watcher reports the position that the setting
 * TRAFFICCAMS_POSITION ("latitude,longitude") gives; without the setting it reports no data.
 */
using System;
using System.Globalization;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        /// <summary>
        /// Latitude and longitude are stored without checks here, unlike the platform
        /// GeoCoordinate, which throws ArgumentOutOfRangeException outside -90 to 90 and -180 to
        /// 180.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum GeoPositionAccuracy
    {
        Default,
        High
    }

    public enum GeoPositionStatus
    {
        Ready,
        Initializing,
        NoData,
        Disabled
    }

    public class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T location)
        {
            Timestamp = timestamp;
            Location = location;
        }

        public DateTimeOffset Timestamp { get; private set; }

        public T Location { get; private set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinateWatcher
    {
        public const string PositionSetting = "TRAFFICCAMS_POSITION";

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
        }

        /// <summary>
        /// Stored but unused here, as is the constructor's accuracy; the platform watcher uses this
        /// threshold to hold back small position changes.
        /// </summary>
        public double MovementThreshold { get; set; }

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged = delegate { };

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged = delegate { };

        public void Start()
        {
            StatusChanged(this, new GeoPositionStatusChangedEventArgs(GeoPositionStatus.Initializing));

            string setting = Environment.GetEnvironmentVariable(PositionSetting);
            if (string.IsNullOrEmpty(setting))
            {
                StatusChanged(this, new GeoPositionStatusChangedEventArgs(GeoPositionStatus.NoData));
                return;
            }

            string[] parts = setting.Split(',');
            var location = new GeoCoordinate(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            StatusChanged(this, new GeoPositionStatusChangedEventArgs(GeoPositionStatus.Ready));
            PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, location)));
        }

        public void Stop()
        {
        }
    }
}
