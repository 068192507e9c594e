/*
 * End-to-end tests for MainViewModel: each test starts the app through the base class against a
 * local server, drives the view model as a page would, and checks what its collection views show
 * and what lands in the Storage directory. Cameras and Favorites read the WebIds in the order the
 * views present them, after sorting and filtering. State passes between steps only through the IoC
 * container and the files in Storage. Favorite saves finish in the background, so every change to
 * favorites waits for the stored list before the next step. Restart rebuilds the app, so a
 * restarted view model sees only what was persisted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Backend.Services.LocalDataPersistence;
using LanvoRa.TrafficCams.Backend.Services.Location;
using LanvoRa.TrafficCams.Helpers;
using LanvoRa.TrafficCams.Services.LocalDataPersistence;
using LanvoRa.TrafficCams.Stubs;
using LanvoRa.TrafficCams.ViewModels;
using Xunit;

namespace LanvoRa.TrafficCams.Tests
{
    /// <summary>
    /// xUnit makes a new instance of this class for every fact, so the constructor runs once per
    /// test.
    /// </summary>
    public class MainViewModelTests : AppTest
    {
        public MainViewModelTests()
        {
            // Each test begins against the server started here. Tests that need an unreachable or
            // refusing server switch to it with UseServer.
            StartServer();
        }

        /// <summary>
        /// OfType skips anything in the view that is not a CameraViewModel. The order is the view's
        /// order, so sorting and filtering show up in the result.
        /// </summary>
        private static string[] Cameras(MainViewModel mainViewModel)
        {
            return mainViewModel.CamerasCollectionViewSource.View.OfType<CameraViewModel>().Select(c => c.Camera.WebId).ToArray();
        }

        private static string[] Favorites(MainViewModel mainViewModel)
        {
            return mainViewModel.FavoriteCamerasCollectionViewSource.View.OfType<CameraViewModel>().Select(c => c.Camera.WebId).ToArray();
        }

        /// <summary>
        /// Adds the favorites one by one. After each add it waits until the stored list matches the
        /// order the view now shows, so every save is on disk before the next add starts.
        /// </summary>
        private void AddFavorites(MainViewModel mainViewModel, params string[] webIds)
        {
            foreach (var webId in webIds)
            {
                mainViewModel.CamerasViewModel.AddFavorite(mainViewModel.CamerasViewModel.CameraViewModels.Single(c => c.Camera.WebId == webId));
                WaitUntilSaved(Favorites(mainViewModel));
            }
        }

        /// <summary>
        /// Each save goes to the thread pool, so one is awaited before the next is made.
        /// </summary>
        private static void WaitUntilSaved(params string[] favorites)
        {
            // The service is resolved on every call. After Restart clears the instances, this
            // returns the new app's service and not the old one.
            var service = IoC.GetInstance<ILocalDataPersistenceService>();
            // The null check guards the Select. SequenceEqual also compares order, so a stored
            // list with the same ids in another order keeps the wait going.
            Ui.WaitUntil(() => service.ReadFavorites() != null && service.ReadFavorites().Select(f => f.WebId).SequenceEqual(favorites));
        }

        private MainViewModel Restart(MainViewModel mainViewModel)
        {
            // Close comes first because closing is what saves the settings (see
            // SettingsAreSavedOnCloseAndRestoredAtStart). Clearing the instances then makes Start
            // build fresh services that read everything back from Storage.
            Program.Close(mainViewModel);
            IoC.ClearInstances();
            return Start();
        }

        [Fact]
        public void StartMigratesLegacySettingsThenLoadsStatesCitiesFavoritesAndNearbyCameras()
        {
            Directory.CreateDirectory(Storage);
            // These legacy settings hold the same location and zoom that choosing Millford gives,
            // so the migrated map shows MLF-1 and MLF-2.
            using (var stream = File.Create(Path.Combine(Storage, "UserSettings.dat")))
                new DataContractSerializer(typeof(UserSettings)).WriteObject(stream, new UserSettings { CurrentMapLocation = new LatLong(47.2529, -122.4443), CurrentMapZoom = 12 });
            using (var stream = File.Create(Path.Combine(Storage, "Favorites.dat")))
                new DataContractSerializer(typeof(IEnumerable<Favorite>)).WriteObject(stream, new List<Favorite> { new Favorite("CDR-1") });

            var mainViewModel = Start();

            Assert.True(mainViewModel.AuthenticationViewModel.IsAuthenticated);
            Assert.Contains("IsAuthenticated: True", Logger.Text);
            Assert.True(mainViewModel.IsTrialVersion);
            Assert.False(mainViewModel.IsTrialActive);
            Assert.Equal(new[] { "Northland", "Southland" }, mainViewModel.StatesCollectionViewSource.View.Cast<StateViewModel>().Select(s => s.Key));
            Assert.Equal(new[] { "CDR-1" }, Favorites(mainViewModel));
            Assert.Equal(new[] { "MLF-1", "MLF-2" }, Cameras(mainViewModel));
            // Only JSON files remain, so both .dat files were removed after migration. States and
            // cities were stored as they loaded.
            Assert.Equal(new[] { "Cities.json", "Favorites.json", "States.json", "UserSettings.json" }, Directory.GetFiles(Storage).Select(Path.GetFileName).OrderBy(f => f));

            // Legacy favorites that cannot be written as JSON stay in their file.
            File.Delete(Path.Combine(Storage, "Favorites.json"));
            // A directory with the JSON file's name makes writing that file fail while the .dat
            // file is recreated.
            Directory.CreateDirectory(Path.Combine(Storage, "Favorites.json"));
            using (var stream = File.Create(Path.Combine(Storage, "Favorites.dat")))
                new DataContractSerializer(typeof(IEnumerable<Favorite>)).WriteObject(stream, new List<Favorite> { new Favorite("CDR-1") });
            IoC.GetInstance<ILocalDataPersistenceService>().MigrateData();
            Assert.True(File.Exists(Path.Combine(Storage, "Favorites.dat")));
        }

        [Fact]
        public void EmptyListMessagesSayWhyTheListIsEmpty()
        {
            var mainViewModel = Start();
            Assert.True(mainViewModel.IsCamerasListEmpty);
            Assert.Equal("To display cameras, choose a city or zoom in on the map.", mainViewModel.EmptyCamerasListMessage);
            Assert.True(mainViewModel.IsFavoritesListEmpty);
            Assert.Equal("You have no favorites.", mainViewModel.EmptyFavoritesListMessage);

            // Ashport is the city the cities test finds disabled. Moving the map afterwards to a
            // point with no cameras gives the no-cameras-nearby message.
            mainViewModel.GoToCity(mainViewModel.CitiesViewModel.CityViewModels.Single(c => c.City.Name == "Ashport"));
            Program.WaitWhileLoading(mainViewModel);
            mainViewModel.CurrentMapLocation = new LatLong(46.5, -118).ToGeoCoordinate();
            // The list can be empty for a moment while an update runs, so the wait also requires
            // IsUpdating to be false before the message is read.
            Ui.WaitUntil(() => Cameras(mainViewModel).Length == 0 && !mainViewModel.CamerasViewModel.IsUpdating);
            Assert.Equal("There are no cameras near the current map location.", mainViewModel.EmptyCamerasListMessage);

            IoC.ClearInstances();
            // No listener is started on this port, and Storage is deleted, so no cached lists
            // exist and every request fails.
            UseServer("http://127.0.0.1:" + FreePort());
            Directory.Delete(Storage, true);
            Assert.Equal("Cannot get data from server.", Start().EmptyCamerasListMessage);
        }

        [Fact]
        public void CamerasAreSortedByDistanceOrNameWithTheirTextsAndPictures()
        {
            var mainViewModel = StartAt("Brookhaven");
            // By distance the order is BRK-1, BRK-3, BRK-2, BRK-4. Turning proximity off gives the
            // name order checked below.
            Assert.Equal(new[] { "BRK-1", "BRK-3", "BRK-2", "BRK-4" }, Cameras(mainViewModel));
            var first = mainViewModel.CamerasCollectionViewSource.View.OfType<CameraViewModel>().First();
            Assert.Equal("0.1 mi away - Traffic closest to camera is traveling North", first.DistanceStatusMessage);
            Assert.Equal("Refreshes every minute", first.RefreshMessage);
            // Downloading the image proves that HalfImageUri points at something the running
            // server actually serves.
            using (var client = new WebClient())
                Assert.NotEmpty(client.DownloadData(first.HalfImageUri));

            mainViewModel.IsSortingByProximity = false;
            Assert.Equal(new[] { "BRK-4", "BRK-2", "BRK-3", "BRK-1" }, Cameras(mainViewModel));
        }

        [Fact]
        public void SearchFiltersTheListByNameAndClearingItShowsAll()
        {
            var mainViewModel = StartAt("Brookhaven");
            mainViewModel.IsFiltering = true;
            // " BRIDGE " still finds BRK-2, which shows the filter ignores surrounding spaces and
            // letter case.
            mainViewModel.FilterText = " BRIDGE ";
            Assert.Equal(new[] { "BRK-2" }, Cameras(mainViewModel));
            mainViewModel.FilterText = "st";
            Assert.Equal(new[] { "BRK-1", "BRK-3", "BRK-2" }, Cameras(mainViewModel));
            mainViewModel.FilterText = "nothing";
            Assert.Equal("No cameras match your search.", mainViewModel.EmptyCamerasListMessage);

            // Turning filtering off clears FilterText to null and brings back all four cameras.
            mainViewModel.IsFiltering = false;
            Assert.Null(mainViewModel.FilterText);
            Assert.Equal(4, Cameras(mainViewModel).Length);
        }

        [Fact]
        public void CameraDetailsStepThroughTheListWithWrapAndAddFavorites()
        {
            var mainViewModel = StartAt("Brookhaven");
            // The list is snapshotted so each camera can be compared by reference after the
            // selection moves.
            var view = mainViewModel.CamerasCollectionViewSource.View.OfType<CameraViewModel>().ToList();
            mainViewModel.SelectCamera(false, view[1]);
            Assert.Equal("2 of 4 cameras", mainViewModel.SelectedCameraIndexMessage);
            // From index 1, three steps forward reach 2, then 3, then wrap to 0. One step back
            // from 0 wraps to 3, which reads "4 of 4".
            mainViewModel.SelectNextCamera();
            mainViewModel.SelectNextCamera();
            mainViewModel.SelectNextCamera();
            Assert.Same(view[0], mainViewModel.SelectedCameraViewModel);
            mainViewModel.SelectPreviousCamera();
            Assert.Equal("4 of 4 cameras", mainViewModel.SelectedCameraIndexMessage);
            // The selection is also written into the user settings.
            Assert.Equal(view[3].Camera.WebId, mainViewModel.UserSettings.SelectedCameraId);

            AddFavorites(mainViewModel, view[3].Camera.WebId);
            Assert.True(view[3].IsFavorite);
            // The first argument picks the favorites list, so the position counts only favorites.
            mainViewModel.SelectCamera(true, view[3]);
            Assert.Equal("1 of 1 favorites", mainViewModel.SelectedCameraIndexMessage);
        }

        [Fact]
        public void FavoritesKeepTheirSavedOrderAcrossStarts()
        {
            var mainViewModel = StartAt("Brookhaven");
            AddFavorites(mainViewModel, "BRK-3", "BRK-1", "BRK-4");
            // After Restart the favorites come only from storage, in the order they were added.
            // Each one is still marked IsFavorite.
            mainViewModel = Restart(mainViewModel);
            Assert.Equal(new[] { "BRK-3", "BRK-1", "BRK-4" }, Favorites(mainViewModel));
            Assert.All(mainViewModel.CamerasViewModel.FavoriteCameraViewModels, f => Assert.True(f.IsFavorite));
        }

        [Fact]
        public void EditFavoritesMovesAndDeletesCheckedOnesWithinItsRules()
        {
            var mainViewModel = StartAt("Brookhaven");
            AddFavorites(mainViewModel, "BRK-1", "BRK-2", "BRK-3");
            var cameras = mainViewModel.CamerasViewModel;
            var favorites = cameras.FavoriteCameraViewModels;
            // With nothing checked, no edit command is allowed.
            Assert.False(cameras.CanDeleteFavorite() || cameras.CanMoveFavoriteUp() || cameras.CanMoveFavoriteDown());

            // The top favorite cannot move up, but it can move down.
            favorites[0].IsChecked = true;
            Assert.False(cameras.CanMoveFavoriteUp());
            Assert.True(cameras.CanMoveFavoriteDown());
            favorites[1].IsChecked = true;
            // BRK-1 and BRK-2 are both checked and move down together. BRK-3 moves above them,
            // giving BRK-3, BRK-1, BRK-2. With the last checked item now at the bottom, only
            // moving up is allowed.
            cameras.MoveCheckedFavoriteDown();
            WaitUntilSaved("BRK-3", "BRK-1", "BRK-2");
            Assert.Equal(new[] { "BRK-3", "BRK-1", "BRK-2" }, Favorites(mainViewModel));
            Assert.False(cameras.CanMoveFavoriteDown());
            Assert.True(cameras.CanMoveFavoriteUp());
            cameras.MoveCheckedFavoriteUp();
            WaitUntilSaved("BRK-1", "BRK-2", "BRK-3");
            Assert.Equal(new[] { "BRK-1", "BRK-2", "BRK-3" }, Favorites(mainViewModel));

            Assert.True(cameras.CanDeleteFavorite());
            // ToList snapshots the checked favorites because RemoveFavorite changes the collection
            // being read. Each removal is saved before the next one starts.
            foreach (var favorite in favorites.Where(c => c.IsChecked).ToList())
            {
                cameras.RemoveFavorite(favorite);
                WaitUntilSaved(Favorites(mainViewModel));
            }
            Assert.Equal(new[] { "BRK-3" }, Favorites(mainViewModel));
            // Removing a favorite also clears IsFavorite on the matching camera in the main list.
            Assert.False(cameras.CameraViewModels.Single(c => c.Camera.WebId == "BRK-1").IsFavorite);
        }

        [Fact]
        public void CitiesListStatesWithTheirPlacedCitiesAndChoosingOneLoadsItsCameras()
        {
            var mainViewModel = Start();
            var states = mainViewModel.StatesCollectionViewSource.View.Cast<StateViewModel>().ToList();
            Assert.Equal(new[] { "Northland", "Southland" }, states.Select(s => s.Key));
            // Cities are grouped under their state and listed by name. Ashport, the first city of
            // Southland, is disabled.
            Assert.Equal(new[] { "Brookhaven", "Millford" }, states[0].Select(c => c.City.Name));
            Assert.Equal(new[] { "Ashport", "Cedar Falls" }, states[1].Select(c => c.City.Name));
            Assert.True(states[1][0].IsDisabled);

            mainViewModel.GoToCity(states[0][1]);
            Program.WaitWhileLoading(mainViewModel);
            // Choosing Millford sets zoom 12 and latitude 47.2529, and with that the map shows
            // cameras.
            Assert.Equal(12, mainViewModel.CurrentMapZoom);
            Assert.Equal(47.2529, mainViewModel.CurrentMapLocation.Latitude);
            Assert.True(mainViewModel.IsMapShowingCameras);
            Assert.Equal(new[] { "MLF-1", "MLF-2" }, Cameras(mainViewModel));
        }

        [Fact]
        public void MovingOrZoomingTheMapUpdatesCamerasOnlyWhenZoomedIn()
        {
            var mainViewModel = Start();
            mainViewModel.CurrentMapLocation = new LatLong(47.6062, -122.3321).ToGeoCoordinate();
            // At zoom 9 the map shows no cameras and the list stays empty. At zoom 10 cameras
            // appear, so the limit lies between the two.
            mainViewModel.CurrentMapZoom = 9;
            Assert.False(mainViewModel.IsMapShowingCameras);
            Assert.Empty(Cameras(mainViewModel));

            mainViewModel.CurrentMapZoom = 10;
            Assert.True(mainViewModel.IsMapShowingCameras);
            Ui.WaitUntil(() => Cameras(mainViewModel).Contains("BRK-1"));
            mainViewModel.CurrentMapLocation = new LatLong(44.0521, -123.0868).ToGeoCoordinate();
            // Moving the zoomed-in map replaces the list with the cameras near the new centre.
            Ui.WaitUntil(() => Cameras(mainViewModel).SequenceEqual(new[] { "CDR-1" }));
        }

        [Fact]
        public void TrackingNeedsAccessThenReportsGpsAndMovesTheMapUnlessMovedByHand()
        {
            var mainViewModel = Start();
            int accessRequests = 0;
            mainViewModel.NeedAccessToLocation += delegate { accessRequests++; };
            // Without AllowAccessToLocation, turning tracking on raises NeedAccessToLocation once
            // and switches tracking back off.
            mainViewModel.IsTrackingLocation = true;
            Assert.Equal(1, accessRequests);
            Assert.False(mainViewModel.IsTrackingLocation);

            mainViewModel.AllowAccessToLocation = true;
            mainViewModel.IsTrackingLocation = true;
            Assert.Equal("locate me: on", mainViewModel.IsTrackingLocationMessage);
            Assert.Equal("gps: no signal", mainViewModel.LocationStatusMessage);

            var locationService = IoC.GetInstance<ILocationService>();
            // Watching is switched off and on again so the location service starts anew after the
            // environment variable changes. The asserts that follow expect it to report that
            // position.
            Environment.SetEnvironmentVariable("TRAFFICCAMS_POSITION", "47.2529,-122.4443");
            locationService.IsWatching = false;
            locationService.IsWatching = true;
            // A GPS fix moves the map to it, and the map then loads the cameras there.
            Assert.Equal("gps: receiving", mainViewModel.LocationStatusMessage);
            Assert.Equal(-122.4443, mainViewModel.CurrentMapLocation.Longitude);
            Program.WaitWhileLoading(mainViewModel);
            Assert.Equal(new[] { "MLF-1", "MLF-2" }, Cameras(mainViewModel));

            var byHand = new LatLong(47.6062, -122.3321).ToGeoCoordinate();
            // Setting a target location and then moving the map there marks the map as moved by
            // hand. The next fix updates Location but leaves CurrentMapLocation where it was.
            mainViewModel.SetCurrentMapTargetLocation(byHand);
            mainViewModel.CurrentMapLocation = byHand;
            Environment.SetEnvironmentVariable("TRAFFICCAMS_POSITION", "44.0521,-123.0868");
            locationService.IsWatching = false;
            locationService.IsWatching = true;
            Assert.Equal(-123.0868, mainViewModel.Location.Longitude);
            Assert.Equal(-122.3321, mainViewModel.CurrentMapLocation.Longitude);
        }

        [Fact]
        public void ClearingTheCacheKeepsSettingsAndFavoritesOnly()
        {
            var mainViewModel = StartAt("Brookhaven");
            AddFavorites(mainViewModel, "BRK-2");
            // Other.dat is an extra file, used to check that clearing the cache removes anything
            // that is not settings or favorites.
            File.WriteAllText(Path.Combine(Storage, "Other.dat"), "old");

            // As the settings page's clear cache button does.
            IoC.GetInstance<ILocalDataPersistenceService>().PersistUserSettings(mainViewModel.UserSettings, true);

            // After clearing, only the favorites and settings files remain. A restart still shows
            // the favorite and four cameras, loaded again for the saved location.
            Assert.Equal(new[] { "Favorites.json", "UserSettings.json" }, Directory.GetFiles(Storage).Select(Path.GetFileName).OrderBy(f => f));
            mainViewModel = Restart(mainViewModel);
            Assert.Equal(new[] { "BRK-2" }, Favorites(mainViewModel));
            Assert.Equal(4, Cameras(mainViewModel).Length);
        }

        [Fact]
        public void TrialAndExpiry()
        {
            // The store stand-in answers unpaid, and the start test sees the trial refused. The paid
            // version does not ask the server for a trial; only a test sets it.
            Logger.Clear();
            // Logger is cleared first so only this launch's requests are checked. The flag is set
            // by reflection before waiting for the launch to finish loading.
            var paid = Program.Launch();
            typeof(MainViewModel).GetProperty("IsTrialVersion").SetValue(paid, false);
            Program.WaitWhileLoading(paid);
            Assert.Contains("GetStates", Logger.Text);
            Assert.DoesNotContain("GetTrialInfo", Logger.Text);

            // Both refusal codes must lead to the expired state. Storage is deleted for each one
            // so no stored lists hide the refusal.
            foreach (var statusCode in new[] { 401, 403 })
            {
                // Disposing the listener at the end of the block stops it. Its pending callback
                // then fails, and Refuse swallows that error.
                using (Refusing(statusCode))
                {
                    IoC.ClearInstances();
                    Directory.Delete(Storage, true);
                    var expired = Start();
                    Assert.True(expired.IsApplicationExpired);
                    Assert.IsType<Services.DataAccess.ApplicationExpiredException>(expired.AuthenticationViewModel.Error);
                    Assert.IsType<Services.DataAccess.ApplicationExpiredException>(expired.StatesViewModel.Error);
                }
            }
        }

        /// <summary>
        /// A server that answers every request with the status code, as the data server does once the app has expired.
        /// </summary>
        private HttpListener Refusing(int statusCode)
        {
            // The listener starts on a free port and the app is pointed at it. The listener is
            // returned so the caller can dispose it.
            var listener = new HttpListener();
            int port = FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(Refuse(listener, statusCode), null);
            UseServer("http://127.0.0.1:" + port);
            return listener;
        }

        private static AsyncCallback Refuse(HttpListener listener, int statusCode)
        {
            // Listening is re-armed right after taking a request, so a new request can arrive
            // while this one is answered. Each answer has only the status code and no body.
            return result =>
            {
                try
                {
                    var context = listener.EndGetContext(result);
                    listener.BeginGetContext(Refuse(listener, statusCode), null);
                    context.Response.StatusCode = statusCode;
                    context.Response.Close();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (HttpListenerException)
                {
                }
            };
        }

        [Fact]
        public void SettingsAreSavedOnCloseAndRestoredAtStart()
        {
            // Choosing a city moves the map without saving: Closing saves it.
            var mainViewModel = StartAt("Millford");
            // Restart closes the app, which saves the settings. The new app then restores
            // Millford's zoom and location and loads its cameras.
            mainViewModel = Restart(mainViewModel);
            Assert.Equal(12, mainViewModel.CurrentMapZoom);
            Assert.Equal(47.2529, mainViewModel.CurrentMapLocation.Latitude);
            Assert.Equal(new[] { "MLF-1", "MLF-2" }, Cameras(mainViewModel));
        }

        /// <summary>
        /// Records each requested timer instead of running it, so a test can check the intervals
        /// and fire the actions by hand. StopAllTimers drops the records.
        /// </summary>
        private sealed class RecordingTimerService : ITimerService
        {
            public readonly List<KeyValuePair<TimeSpan, Action>> Timers = new List<KeyValuePair<TimeSpan, Action>>();

            public void StartTimer(TimeSpan timeSpan, Action action)
            {
                Timers.Add(new KeyValuePair<TimeSpan, Action>(timeSpan, action));
            }

            public void StopAllTimers()
            {
                Timers.Clear();
            }
        }

        [Fact]
        public void DataIsFetchedAgainWhenItExpires()
        {
            var mainViewModel = Program.Launch();
            var timers = new RecordingTimerService();
            // The recording service is registered before the waits, so timers asked for while data
            // loads are recorded here.
            IoC.RegisterInstance(typeof(ITimerService), timers);
            Program.WaitWhileLoading(mainViewModel);
            mainViewModel.GoToCity(mainViewModel.CitiesViewModel.CityViewModels.Single(c => c.City.Name == "Brookhaven"));
            Program.WaitWhileLoading(mainViewModel);

            // Authentication and cameras expire in 10 minutes, cities in a day, states in a week.
            var spans = timers.Timers.Select(t => Math.Round(t.Key.TotalMinutes)).OrderBy(m => m).ToArray();
            Assert.Equal(new double[] { 10, 10, 24 * 60, 7 * 24 * 60 }, spans);

            var camerasInfo = mainViewModel.CamerasViewModel.CamerasInfo;
            var statesInfo = mainViewModel.StatesViewModel.StatesInfo;
            // Only the cameras data is marked expired. The timers list is copied because firing a
            // timer can add new entries to it.
            camerasInfo.ExpirationDate = DateTime.Now;
            foreach (var timer in timers.Timers.ToList())
                timer.Value();
            // The wait compares references, so it ends only once new info objects have replaced
            // the old ones.
            Ui.WaitUntil(() => mainViewModel.CamerasViewModel.CamerasInfo != camerasInfo && mainViewModel.StatesViewModel.StatesInfo != statesInfo);
            Assert.Equal(4, Cameras(mainViewModel).Length);

            // Expired meanwhile, the next refresh drops the data.
            using (Refusing(403))
            {
                // With every request now refused with 403, the refresh drops the cities and
                // cameras data. The lists and states view become empty and the app reports itself
                // expired.
                mainViewModel.CamerasViewModel.CamerasInfo.ExpirationDate = DateTime.Now;
                foreach (var timer in timers.Timers.ToList())
                    timer.Value();
                Ui.WaitUntil(() => mainViewModel.CitiesViewModel.CitiesInfo == null && mainViewModel.CamerasViewModel.CamerasInfo == null);
                Assert.True(mainViewModel.IsApplicationExpired);
                Assert.Empty(Cameras(mainViewModel));
                Assert.Empty(mainViewModel.CitiesViewModel.CityViewModels);
                Assert.Empty(mainViewModel.StatesCollectionViewSource.View.Cast<StateViewModel>());
            }
        }

        [Fact]
        public void StoredListsAreUsedUntilTheyExpireThenAskedForAgain()
        {
            // The service writes straight to Storage before any app starts. The first start then
            // finds stored lists with an hour left.
            var service = new ProductionLocalDataPersistenceService();
            service.PersistStates(new StatesInfo { States = new[] { new State("OL", "Oldland") }, ExpirationDate = DateTime.Now.AddHours(1) });
            service.PersistCities(new CitiesInfo { Cities = new[] { new City("OT", "Oldtown", "OL", null, new LatLong(40, -100)) }, ExpirationDate = DateTime.Now.AddHours(1) });
            UseServer("http://127.0.0.1:" + FreePort());
            // The server address has no listener, so the single Oldland state can only come from
            // the stored file.
            var offline = Start();
            Assert.Equal("Oldland", offline.StatesCollectionViewSource.View.Cast<StateViewModel>().Single().Key);

            // Expiration dates one second in the past make the stored lists stale. The restarted
            // server is then asked again, and the stored cities are overwritten.
            service.PersistStates(new StatesInfo { States = new[] { new State("OL", "Oldland") }, ExpirationDate = DateTime.Now.AddSeconds(-1) });
            service.PersistCities(new CitiesInfo { Cities = new[] { new City("OT", "Oldtown", "OL", null, new LatLong(40, -100)) }, ExpirationDate = DateTime.Now.AddSeconds(-1) });
            StartServer();
            IoC.ClearInstances();
            var online = Start();
            Assert.Equal(new[] { "Northland", "Southland" }, online.StatesCollectionViewSource.View.Cast<StateViewModel>().Select(s => s.Key));
            Assert.DoesNotContain(online.CitiesViewModel.CityViewModels, c => c.City.Name == "Oldtown");
            // The new cities file expires more than 23 hours from now, which matches the one-day
            // lifetime of cities.
            Assert.True(service.ReadCities().ExpirationDate > DateTime.Now.AddHours(23));
        }
    }
}
