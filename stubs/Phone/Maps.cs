/*
 * Stand-in for the geometry of the phone's map control (Microsoft.Phone.Controls.Maps): a rectangle
 * of latitude and longitude, and the Web Mercator projection between locations and the map's
 * logical space, where the world is the unit square with (0, 0) at its north-west corner.
 */
using System;
using System.Device.Location;
using System.Windows;

namespace Microsoft.Phone.Controls.Maps
{
    public class LocationRect
    {
        public LocationRect(GeoCoordinate center, double width, double height)
        {
            North = center.Latitude + height / 2;
            South = center.Latitude - height / 2;
            West = center.Longitude - width / 2;
            East = center.Longitude + width / 2;
        }

        public double North { get; private set; }

        public double South { get; private set; }

        public double West { get; private set; }

        public double East { get; private set; }

        public double Width { get { return East - West; } }

        public double Height { get { return North - South; } }

        public GeoCoordinate Center { get { return new GeoCoordinate((North + South) / 2, (West + East) / 2); } }

        public GeoCoordinate Northwest { get { return new GeoCoordinate(North, West); } }

        public GeoCoordinate Northeast { get { return new GeoCoordinate(North, East); } }

        public GeoCoordinate Southwest { get { return new GeoCoordinate(South, West); } }

        public GeoCoordinate Southeast { get { return new GeoCoordinate(South, East); } }

        public bool Intersects(LocationRect rect)
        {
            if (rect.South > North || rect.North < South)
                return false;

            // Longitudes are compared across the 180th meridian.
            double apart = Math.Abs(rect.Center.Longitude - Center.Longitude) % 360;
            return Math.Min(apart, 360 - apart) <= (Width + rect.Width) / 2;
        }
    }
}

namespace Microsoft.Phone.Controls.Maps.Core
{
    public static class MercatorUtility
    {
        public const double MaxLatitude = 85.051128;

        public static Point LocationToLogicalPoint(GeoCoordinate location)
        {
            double sinLatitude = Math.Sin(location.Latitude * Math.PI / 180);
            return new Point(
                (location.Longitude + 180) / 360,
                0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI));
        }

        public static GeoCoordinate LogicalPointToLocation(Point logicalPoint)
        {
            return new GeoCoordinate(
                90 - 360 * Math.Atan(Math.Exp((logicalPoint.Y - 0.5) * 2 * Math.PI)) / Math.PI,
                logicalPoint.X * 360 - 180);
        }

        public static GeoCoordinate NormalizeLocation(GeoCoordinate location)
        {
            double longitude = ((location.Longitude + 180) % 360 + 360) % 360 - 180;
            return new GeoCoordinate(Math.Max(-MaxLatitude, Math.Min(MaxLatitude, location.Latitude)), longitude);
        }

        public static Point NormalizeLogicalPoint(Point logicalPoint, Point fallbackPoint)
        {
            if (double.IsNaN(logicalPoint.X) || double.IsInfinity(logicalPoint.X) || double.IsNaN(logicalPoint.Y) || double.IsInfinity(logicalPoint.Y))
                return fallbackPoint;

            return new Point(logicalPoint.X - Math.Floor(logicalPoint.X), Math.Max(0, Math.Min(1, logicalPoint.Y)));
        }
    }
}
