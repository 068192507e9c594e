/*
 * Holds user preferences for list sorting, filtering, favorites indexing, the selected camera,
 * location permission and tracking, and the map view. The constructor sets every default, and
 * ToString renders one indented line per setting except ShouldMigrateLocalData.
 */
using LanvoRa.TrafficCams.Backend.Models;
using System.Runtime.Serialization;

namespace LanvoRa.TrafficCams.Backend.Models
{
    public class UserSettings
    {
        public bool IsSortingByProximity { get; set; }
        public bool IsFiltering { get; set; }
        public string FilterText { get; set; }
        public bool IsIndexingFavorites { get; set; }
        public string SelectedCameraId { get; set; }

        public bool HaveAskedForAccessToLocation { get; set; }
        public bool AllowAccessToLocation { get; set; }
        public bool IsTrackingLocation { get; set; }

        public LatLong CurrentMapLocation { get; set; }
        public double CurrentMapZoom { get; set; }

        /// <summary>
        /// Sorting by proximity starts on; the map starts at this fixed centre with zoom 4, and
        /// every other flag starts false or null.
        /// </summary>
        public UserSettings()
        {
            IsSortingByProximity = true;
            IsFiltering = false;
            FilterText = null;
            IsIndexingFavorites = false;
            SelectedCameraId = null;
            HaveAskedForAccessToLocation = false;
            AllowAccessToLocation = false;
            IsTrackingLocation = false;
            CurrentMapLocation = new LatLong(37.7634334466286, -99.81788231914435);
            CurrentMapZoom = 4;
            ShouldMigrateLocalData = false;
        }

        public override string ToString()
        {
            // Formats with the current culture, so coordinates and zoom may use a comma decimal,
            // unlike LatLong.ToString. Lines are joined with CRLF, and the map location is printed
            // from its two parts rather than through LatLong.ToString.
            return string.Format("    IsSortingByProximity: {0}\r\n" +
"    IsFiltering: {1}\r\n" +
"    FilterText: {2}\r\n" +
"    IsIndexingFavorites: {3}\r\n" +
"    SelectedCameraId: {4}\r\n" +
"    HaveAskedForAccessToLocation: {5}\r\n" +
"    AllowAccessToLocation: {6}\r\n" +
"    IsTrackingLocation: {7}\r\n" +
"    CurrentMapLocation: ({8}, {9})\r\n" +
"    CurrentMapZoom: {10}",
                IsSortingByProximity,
                IsFiltering,
                FilterText,
                IsIndexingFavorites,
                SelectedCameraId,
                HaveAskedForAccessToLocation,
                AllowAccessToLocation,
                IsTrackingLocation,
                CurrentMapLocation.Latitude, CurrentMapLocation.Longitude,
                CurrentMapZoom);
        }

        /// <summary>
        /// The type has no data contract, so its public properties serialize by default; this
        /// attribute keeps the flag out of that output.
        /// </summary>
        [IgnoreDataMember]
        public bool ShouldMigrateLocalData { get; set; }
    }
}
