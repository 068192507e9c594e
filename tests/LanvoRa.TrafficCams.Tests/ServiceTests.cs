/*
 * Tests local persistence, map geometry and the camera view model's texts. Because the class
 * derives from AppTest, each test runs with its own empty temporary storage folder. The camera
 * test also gets its own camera data server.
 */
using System;
using System.IO;
using System.Linq;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Helpers;
using LanvoRa.TrafficCams.Services.LocalDataPersistence;
using LanvoRa.TrafficCams.ViewModels;
using Microsoft.Phone.Controls.Maps;
using Xunit;

namespace LanvoRa.TrafficCams.Tests
{
    public class ServiceTests : AppTest
    {
        [Fact]
        public void PersistenceRoundTripsEachKindAndReadsNothingFromABrokenFile()
        {
            // The service reads and writes files in the per-test Storage folder, as the broken
            // States.json written at the end of this test shows.
            var service = new ProductionLocalDataPersistenceService();
            // The expiration dates are two days in the past, yet they still read back unchanged:
            // reading returns the data whatever its expiry.
            var expired = DateTime.Now.AddDays(-2);
            service.PersistUserSettings(new UserSettings { IsSortingByProximity = false, FilterText = "bridge", CurrentMapLocation = new LatLong(47.25, -122.44), CurrentMapZoom = 11 });
            // Favorites are written as B then A, and they read back in that same order, not
            // sorted.
            service.PersistFavorites(new[] { new Favorite("B"), new Favorite("A") });
            // The city is built with the "closed" alert, and the assertion below expects its
            // IsDisabled to read back as true.
            service.PersistCities(new CitiesInfo { Cities = new[] { new City("T", "Town", "S", "closed", new LatLong(1, 2)) }, ExpirationDate = expired });
            service.PersistStates(new StatesInfo { States = new[] { new State("S", "State") }, ExpirationDate = expired });

            var settings = service.ReadUserSettings();
            Assert.False(settings.IsSortingByProximity);
            Assert.Equal("bridge", settings.FilterText);
            Assert.Equal(new LatLong(47.25, -122.44), settings.CurrentMapLocation);
            Assert.Equal(11, settings.CurrentMapZoom);
            Assert.Equal(new[] { "B", "A" }, service.ReadFavorites().Select(f => f.WebId));
            var city = service.ReadCities().Cities.Single();
            Assert.Equal(new object[] { "T", "Town", "S", "closed", true, new LatLong(1, 2) }, new object[] { city.Code, city.Name, city.StateCode, city.Alert, city.IsDisabled, city.Location });
            // Dates are compared with a one-second tolerance rather than for exact equality.
            Assert.True(Math.Abs((service.ReadCities().ExpirationDate - expired).TotalSeconds) < 1);
            Assert.Equal("State", service.ReadStates().States.Single().Name);
            Assert.True(Math.Abs((service.ReadStates().ExpirationDate - expired).TotalSeconds) < 1);

            // Overwriting the file with invalid JSON makes the read return null instead of
            // throwing.
            File.WriteAllText(Path.Combine(Storage, "States.json"), "{ broken");
            Assert.Null(service.ReadStates());
        }

        [Fact]
        public void MapHelperMeasuresGreatCirclesAndBoundsTheMap()
        {
            var equator = new LatLong(0, 0).ToGeoCoordinate();
            // One degree of longitude on the equator is 3963.1676 × π / 180 ≈ 69.17 miles, checked
            // to two decimals.
            Assert.Equal(69.17, MapHelper.DistanceInMiles(equator, new LatLong(0, 1).ToGeoCoordinate()), 2);
            // Past a right angle the other branch of AngleBetween is taken.
            Assert.Equal(3963.1676 * 2 * Math.PI / 3, MapHelper.DistanceInMiles(equator, new LatLong(0, 120).ToGeoCoordinate()), 3);

            // At zoom 10 the width is checked exactly, while the height is only checked within a
            // range.
            LocationRect bounds = MapHelper.GetMapBounds(new LatLong(47.6, -122.3).ToGeoCoordinate(), 10);
            Assert.Equal(0.84375, bounds.Width, 5);
            Assert.Equal(47.6, bounds.Center.Latitude, 2);
            Assert.Equal(-122.3, bounds.Center.Longitude, 5);
            Assert.True(bounds.Height > 0.5 && bounds.Height < 0.6);
            // The half-width is 0.421875 degrees. The point 0.3 degrees east of the center lies
            // inside, and the point 0.5 degrees east lies outside.
            Assert.True(bounds.Contains(new LatLong(47.7, -122.0)));
            Assert.False(bounds.Contains(new LatLong(47.6, -121.8)));

            // Zoomed out past one world width, the bounds hold every longitude.
            Assert.Equal(360, MapHelper.GetMapBounds(new LatLong(10, 170).ToGeoCoordinate(), 0).Width);
        }

        [Fact]
        public void CameraViewModelTurnsTheCameraIntoTexts()
        {
            // The server must be running, and its address set, before Start launches the app, so
            // that loading reads from it.
            StartServer();
            var mainViewModel = Start();
            // Each camera sits 0.05 degrees of longitude east of the current map location, so
            // every distance message is measured from there.
            Func<string, bool, int, CameraViewModel> camera = (orientation, isDisabled, refreshRate) =>
                new CameraViewModel(mainViewModel.CamerasViewModel, new Camera("BRK-1", "Harbor", orientation, isDisabled, refreshRate, "BRK", "p",
                    new LatLong(mainViewModel.CurrentMapLocation.Latitude, mainViewModel.CurrentMapLocation.Longitude + 0.05)));

            var north = camera("North", false, 60000);
            Assert.Equal("Traffic closest to camera is traveling North", north.StatusMessage);
            Assert.Equal("2.7 mi away", north.DistanceMessage);
            Assert.Equal("2.7 mi away - Traffic closest to camera is traveling North", north.DistanceStatusMessage);
            // Refresh rates are in milliseconds: 60000 gives "every minute", 90000 gives 1.5
            // minutes, 7200000 gives 2 hours, 30000 gives 30 seconds, and 0 gives no message.
            Assert.Equal("Refreshes every minute", north.RefreshMessage);
            // Both image URIs join the server address, the camera code and the public token. Only
            // the half-size one adds size=thumbnail.
            Assert.Equal(ServerAddress + "/images/stub/BRK-1?size=thumbnail&token=" + mainViewModel.AuthenticationViewModel.AuthenticationInfo.PubToken, north.HalfImageUri.ToString());
            Assert.Equal(ServerAddress + "/images/stub/BRK-1?token=" + mainViewModel.AuthenticationViewModel.AuthenticationInfo.PubToken, north.FullImageUri.ToString());

            Assert.Equal("Camera is located in the median", camera("Median", false, 0).StatusMessage);
            Assert.Null(camera("Median", false, 0).RefreshMessage);
            // "North" and "Median" become fixed sentences. Any other orientation text is trimmed
            // and shown as it is.
            Assert.Equal("Looking at the bridge", camera(" Looking at the bridge ", false, 0).StatusMessage);
            // A disabled camera shows the unavailable message, whatever its orientation.
            Assert.Equal("This camera is temporarily unavailable", camera("North", true, 0).StatusMessage);
            var blank = camera("  ", false, 90000);
            Assert.Null(blank.StatusMessage);
            // With no status message, the combined message is just the distance, without the " - "
            // separator.
            Assert.Equal("2.7 mi away", blank.DistanceStatusMessage);
            Assert.Equal("Refreshes every 1.5 minutes", blank.RefreshMessage);
            Assert.Equal("Refreshes every 2 hours", camera("", false, 7200000).RefreshMessage);
            Assert.Equal("Refreshes every 30 seconds", camera("", false, 30000).RefreshMessage);
        }
    }
}
