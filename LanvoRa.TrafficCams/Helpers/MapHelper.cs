/*
 * Helpers that connect the app's LatLong model to the map control's geometry: converting
 * coordinates, testing whether a point lies in a LocationRect, measuring great-circle distance,
 * and estimating the visible bounds for a center and zoom level. Distance goes through Vector3D by
 * turning both points into unit vectors and scaling the angle between them by the Earth's radius.
 * Bounds are worked out in the map's Mercator logical space, where one world width is 1.
 */
namespace LanvoRa.TrafficCams.Helpers
{
    using System;
    using System.Device.Location;
    using System.Windows;
    using Microsoft.Phone.Controls.Maps;
    using Microsoft.Phone.Controls.Maps.Core;
    using LanvoRa.TrafficCams.Backend.Models;

    public static class MapHelper
    {
        private const double LatitudeLongitudeTolerance = .0000001;

        public static GeoCoordinate ToGeoCoordinate(this LatLong latlong)
        {
            return new GeoCoordinate(latlong.Latitude, latlong.Longitude);
        }

        public static LatLong ToLatLong(this GeoCoordinate geocoord)
        {
            return new LatLong(geocoord.Latitude, geocoord.Longitude);
        }

        public static bool Contains(this LocationRect locationRect, LatLong latLong)
        {
            var location = latLong.ToGeoCoordinate();
            // A zero-size rectangle at the point turns Intersects into a point-in-rectangle test.
            var pointRect = new LocationRect(location, 0, 0);

            return locationRect.Intersects(pointRect);
        }

        public static double DistanceInMiles(GeoCoordinate coordinate1, GeoCoordinate coordinate2)
        {
            var cart1 = SphericalToCartesian(coordinate1);
            var cart2 = SphericalToCartesian(coordinate2);
            // Example: two equator points 1 degree apart give an angle of about 0.01745 radians,
            // which is about 69.2 miles.
            var angleBetween = Vector3D.AngleBetween(cart1, cart2);

            // 3,963 miles is the approximate radius of the circle that passes through the equator
            return 3963.1676 * angleBetween;
        }

        public static Vector3D SphericalToCartesian(GeoCoordinate coordinate)
        {
            const double Rad = Math.PI / 180;

            var latitudeRadians = coordinate.Latitude * Rad;
            var longitudeRadians = coordinate.Longitude * Rad;

            // cos(latitude) is the radius of that latitude's circle on a unit sphere, so the
            // result always has length 1, which AngleBetween relies on.
            var norm = Math.Cos(latitudeRadians);

            return new Vector3D(
                norm * Math.Cos(longitudeRadians),
                norm * Math.Sin(longitudeRadians),
                Math.Sin(latitudeRadians));
        }

        public static LocationRect GetMapBounds(GeoCoordinate center, double zoomLevel)
        {
            var centerPoint = LocationToLogicalPoint(center);

            // Each zoom step halves this half-edge in logical units. At zoom 10 it is 1.2 × 2^-10
            // ≈ 0.00117, so the box spans about 0.00234 of the world width, roughly 0.84 degrees
            // of longitude.
            var edgeFromCenter = 1.2 * Math.Pow(2, -zoomLevel);

            var logicalPoint1 = new Point(centerPoint.X - edgeFromCenter, centerPoint.Y - edgeFromCenter);
            var logicalPoint2 = new Point(centerPoint.X + edgeFromCenter, centerPoint.Y + edgeFromCenter);
            var topLeft = LogicalPointToLocation(logicalPoint1);
            var bottomRight = LogicalPointToLocation(logicalPoint2);
            // The center's longitude comes from the midpoint of the logical X range. Its latitude
            // is then averaged from the two corners, because Mercator Y is not linear in latitude.
            center = LogicalPointToLocation(new Point((logicalPoint2.X + logicalPoint1.X) / 2, 0));
            center.Latitude = (topLeft.Latitude + bottomRight.Latitude) / 2;
            var northSouth = topLeft.Latitude - bottomRight.Latitude;
            var eastWest = logicalPoint2.X - logicalPoint1.X;
            // A width of more than one world is capped at 360 degrees; the height is the corners'
            // latitude difference in degrees.
            return new LocationRect(center, eastWest <= 1 ? eastWest * 360 : 360, northSouth);
        }

        private static GeoCoordinate LogicalPointToLocation(Point logicalPoint)
        {
            var location = MercatorUtility.LogicalPointToLocation(logicalPoint);
            return MercatorUtility.NormalizeLocation(location);
        }

        private static Point LocationToLogicalPoint(GeoCoordinate location)
        {
            var fallbackPoint = new Point(.5, .5);
            var point = MercatorUtility.LocationToLogicalPoint(location);
            return MercatorUtility.NormalizeLogicalPoint(point, fallbackPoint);
        }
    }
}
