/*
 * Adapts the platform GeoCoordinateWatcher to the base location service. Status readings are
 * mapped to LocationStatus, and non-null positions become LatLong values, which the base class
 * then announces through PropertyChanged.
 */
using System;
using System.Windows;

using System.Device.Location;
using LanvoRa.TrafficCams.Backend.Services.Location;

namespace LanvoRa.TrafficCams.Services.Location
{
    public sealed class ProductionLocationService : LocationServiceBase
    {
        private GeoCoordinateWatcher _watcher;

        public ProductionLocationService()
        {
            _watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
            // Position events come only after a move of at least 20 meters, which limits updates
            // while the user barely moves.
            _watcher.MovementThreshold = 20;
            _watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(Watcher_StatusChanged);
            _watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(Watcher_PositionChanged);
            // This runs in the constructor, before anyone can subscribe, so no listener sees this
            // change.
            IsAvailable = true;
        }

        protected override void Start()
        {
            _watcher.Start();
        }

        protected override void Stop()
        {
            _watcher.Stop();
        }

        private void Watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            // Only Initializing and Ready map directly; every other watcher status, such as
            // Disabled, is reported as NoData.
            Status = e.Status == GeoPositionStatus.Initializing ? LocationStatus.Initializing
                : e.Status == GeoPositionStatus.Ready ? LocationStatus.Ready
                : LocationStatus.NoData;
        }

        private void Watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // A reading with no location is skipped, so Location keeps its last value.
            if (e.Position.Location != null)
            {
                this.Location = new Backend.Models.LatLong(e.Position.Location.Latitude, e.Position.Location.Longitude);
            }
        }
    }
}
