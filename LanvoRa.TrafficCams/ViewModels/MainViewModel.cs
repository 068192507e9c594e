/*
 * Coordinates the main screen of a traffic camera app. It loads saved user settings, builds child
 * view models for authentication, states, cities and cameras, and exposes sorted and filtered
 * collection views over them for binding. Startup runs as the Initialize step sequence handed to
 * the base class Execute. Map moves, zoom changes, GPS fixes and city choices all go through
 * GoToLocation and UpdateCameras, which query cameras for the current map bounds. Two nesting
 * counters let overlapping operations share one loading flag and one server-access flag. Most user
 * choices are written back into UserSettings and persisted through SaveUserSettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Info;
using Microsoft.Phone.Marketplace;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Backend.PersistCommands;
using LanvoRa.TrafficCams.Backend.Backend.ServerQueries;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Backend.Services.Location;
using LanvoRa.TrafficCams.Backend.Services.LocalDataPersistence;
using LanvoRa.TrafficCams.Backend.Services.Timing;
using LanvoRa.TrafficCams.Controls;
using LanvoRa.TrafficCams.Helpers;
using LanvoRa.TrafficCams.Services.DataAccess;

namespace LanvoRa.TrafficCams.ViewModels
{
    public sealed class MainViewModel : ViewModelBase, IPlace
    {
        /// <summary>
        /// Seconds that must pass after the user moves the map before GPS fixes recenter it again;
        /// LocationService_PropertyChanged compares this against TotalSeconds.
        /// </summary>
        private const double TimeUntilTrackingResumes = 10;
        /// <summary>
        /// Zoom level at or above which the map asks for cameras: zoom 9.5 gives
        /// IsMapShowingCameras false and a null CurrentMapBounds, while 10.0 gives true.
        /// </summary>
        private const double MapZoomThresholdToShowCameras = 10.0;
        /// <summary>
        /// Zoom applied when jumping to a city, and by GoToLocation when a loading jump starts
        /// while the map is zoomed out below the threshold.
        /// </summary>
        private const double MapZoomForCamerasInCity = 12.0;

        /// <summary>
        /// Minimum seconds between distance recalculations in UpdateCameras, read once from the
        /// registered service when the view model is built.
        /// </summary>
        private double TimeBetweenCameraDistanceUpdates = IoC.GetInstance<ICameraDistanceTimeService>().GetTimeBetweenCameraDistanceUpdates();

        #region Events

        /// <summary>
        /// Raised instead of enabling tracking when the user turns tracking on without having
        /// allowed location access; the tracking setting is left unchanged.
        /// </summary>
        public event EventHandler NeedAccessToLocation;

        #endregion // Events

        #region Constructors

        public MainViewModel()
        {
            // Determine trial status.
            LicenseInformation licenseInformation = new LicenseInformation();
            IsTrialVersion = licenseInformation.IsTrial();

            // Create user settings.
            Logger.Log("Reading user settings.");
            ILocalDataPersistenceService localDataPersistenceService = IoC.GetInstance<ILocalDataPersistenceService>();
            // Falls back to default settings when nothing has been persisted yet.
            UserSettings = localDataPersistenceService.ReadUserSettings() ?? new UserSettings();
            // Derived from the saved zoom so the map state is correct before any zoom change
            // arrives.
            IsMapShowingCameras = UserSettings.CurrentMapZoom >= MapZoomThresholdToShowCameras;

            // Create viewmodels.
            AuthenticationViewModel = new AuthenticationViewModel(this);
            StatesViewModel = new StatesViewModel(this);
            CitiesViewModel = new CitiesViewModel(this);
            CamerasViewModel = new CamerasViewModel(this);
            // Favorites emptiness depends on this collection's count, so every add or remove
            // re-notifies the binding.
            CamerasViewModel.FavoriteCameraViewModels.CollectionChanged += delegate { OnPropertyChanged("IsFavoritesListEmpty"); };

            // Create views.
            StatesCollectionViewSource = new CollectionViewSource();
            StatesCollectionViewSource.SortDescriptions.Add(new SortDescription("State.Name", ListSortDirection.Ascending));
            StatesCollectionViewSource.Filter +=
                (sender, e) =>
                {
                    // States with no cities are hidden from the list; ModifyCitiesInStates
                    // refreshes this view so the rule is re-checked after cities move.
                    e.Accepted = ((StateViewModel)e.Item).Count > 0;
                };
            CamerasCollectionViewSource = new CollectionViewSource();
            // The saved filter text and sort mode are applied before any Source is set; both
            // methods skip the Refresh while View is still null.
            UpdateFilter();
            UpdateSortDescription();
            MapCamerasCollectionViewSource = new CollectionViewSource();
            // Map pins are ordered by descending MapSortKey, independent of the list sort.
            MapCamerasCollectionViewSource.SortDescriptions.Add(new SortDescription("MapSortKey", ListSortDirection.Descending));
            FavoriteCamerasCollectionViewSource = new CollectionViewSource();

            // Initialize.
            Execute(Initialize());

            // Setup events.
            _locationService = IoC.GetInstance<ILocationService>();
            // The location service is wired after startup has been handed to Execute; its changes
            // are relayed as notifications and, while tracking, move the map.
            _locationService.PropertyChanged += LocationService_PropertyChanged;
            if (UserSettings.IsTrackingLocation)
            {
                // Restoring saved tracking: if a fix is already Ready, the map jumps to it at once
                // as a loading move; otherwise _isStartingTracking stays false, so the later first
                // fix moves the map without loading state.
                _locationService.IsWatching = true;
                if (_locationService.Status == LocationStatus.Ready)
                {
                    _isStartingTracking = true;
                    // The flag brackets the jump so that map-center reports made during it are not
                    // recorded as user moves by SetCurrentMapTargetLocation.
                    _isChangingLocationToTrack = true;
                    GoToLocation(_locationService.Location, isLoading: _isStartingTracking);
                    _isChangingLocationToTrack = false;
                    _isStartingTracking = false;
                }
            }
        }

        #endregion // Constructors

        #region Services

        private ILocationService _locationService;

        #endregion // Services

        #region State

        /// <summary>
        /// Nesting counter behind IsAccessingServer, raised by BeginServerAccess and lowered by
        /// EndServerAccess.
        /// </summary>
        private int _serverAccessCount;
        /// <summary>
        /// Nesting counter behind IsLoading; every BeginLoading needs one matching EndLoading, made
        /// either directly or by UpdateCameras with callEndLoading true.
        /// </summary>
        private int _loadingCount;
        /// <summary>
        /// True only while a GPS-driven GoToLocation runs, so SetCurrentMapTargetLocation can tell
        /// tracked moves from user moves.
        /// </summary>
        private bool _isChangingLocationToTrack;
        /// <summary>
        /// True from enabling tracking until the first tracked jump, so that jump shows loading
        /// state; setting CurrentMapLocation clears it.
        /// </summary>
        private bool _isStartingTracking;
        /// <summary>
        /// Set at the end of Initialize; until then ExecuteUpdateCameras queues nothing and returns
        /// false.
        /// </summary>
        private bool _hasInitializedCameras;

        #endregion // State

        #region Models

        /// <summary>
        /// Holds the persisted state that most properties read and write: map location and zoom,
        /// filter, sort, tracking and selection.
        /// </summary>
        public UserSettings UserSettings { get; private set; }

        #endregion // Models

        #region ViewModels

        public AuthenticationViewModel AuthenticationViewModel { get; private set; }
        public StatesViewModel StatesViewModel { get; private set; }
        public CitiesViewModel CitiesViewModel { get; private set; }
        public CamerasViewModel CamerasViewModel { get; private set; }

        #endregion // ViewModels

        #region Collection Views

        public CollectionViewSource StatesCollectionViewSource { get; private set; }
        public CollectionViewSource CamerasCollectionViewSource { get; private set; }
        public CollectionViewSource MapCamerasCollectionViewSource { get; private set; }
        public CollectionViewSource FavoriteCamerasCollectionViewSource { get; private set; }

        #endregion // Collection Views

        #region Current Selections

        private CameraViewModel _selectedCameraViewModel;
        public CameraViewModel SelectedCameraViewModel
        {
            get { return _selectedCameraViewModel; }
            private set
            {
                // The camera's WebId is stored so Initialize can restore the selection on the next
                // launch; callers persist it with SaveUserSettings.
                if (SetField(ref _selectedCameraViewModel, value, "SelectedCameraViewModel"))
                {
                    UserSettings.SelectedCameraId = value.Camera.WebId;
                }
            }
        }

        private int _selectedCameraIndex;
        public int SelectedCameraIndex
        {
            get { return _selectedCameraIndex; }
            private set
            {
                // The message notification fires every time, since the count in the message can
                // change even when the index does not.
                SetField(ref _selectedCameraIndex, value, "SelectedCameraIndex");
                OnPropertyChanged("SelectedCameraIndexMessage");
            }
        }

        /// <summary>
        /// Chooses whether navigation and the index message use the favorites view or the full
        /// camera view; the choice is kept in UserSettings.
        /// </summary>
        public bool IsIndexingFavorites
        {
            get { return UserSettings.IsIndexingFavorites; }
            private set
            {
                if (UserSettings.IsIndexingFavorites != value)
                {
                    UserSettings.IsIndexingFavorites = value;
                    OnPropertyChanged("SelectedCameraIndexMessage");
                }
            }
        }

        private int CollectionViewCount
        {
            get
            {
                // Counts only camera items that pass the view's current filter, so a search
                // shrinks the total; gives 0 when no view exists yet.
                var view = IndexingCollectionView;
                return view != null
                            ? view.OfType<CameraViewModel>().Count()
                            : 0;
            }
        }

        private ICollectionView IndexingCollectionView
        {
            get
            {
                return IsIndexingFavorites
                            ? FavoriteCamerasCollectionViewSource.View
                            : CamerasCollectionViewSource.View;
            }
        }

        public string SelectedCameraIndexMessage
        {
            get
            {
                string listName = IsIndexingFavorites ? "favorites" : "cameras";
                // The index is shown one-based: index 2 in a filtered view of 7 cameras yields "3
                // of 7 cameras".
                return string.Format("{0} of {1} {2}", SelectedCameraIndex + 1, CollectionViewCount, listName);
            }
        }

        #endregion // Current Selections

        #region Camera and Cities List Status

        public bool IsLoading 
        { 
            // Busy while at least one BeginLoading has not yet been matched by EndLoading.
            get { return _loadingCount > 0; } 
        }

        public bool IsCitiesListLoading
        {
            get
            {
                // Holds only during loading when no cities are known; IsCitiesListEmpty uses the
                // same condition outside loading, so the two never hold at once.
                return 
                    IsLoading &&
                    (StatesViewModel.StateViewModels.Count == 0 ||
                     StatesViewModel.StateViewModels.All(s => CitiesViewModel.CityViewModels.Count == 0));
            }
        }

        public bool IsCitiesListEmpty
        {
            get
            {
                return
                    !IsLoading &&
                    (StatesViewModel.StateViewModels.Count == 0 ||
                     StatesViewModel.StateViewModels.All(s => CitiesViewModel.CityViewModels.Count == 0));
            }
        }

        public bool IsCamerasListEmpty
        {
            get
            {
                // Counts the filtered view, so a search that matches nothing also counts as empty;
                // false until the view exists.
                return 
                    !IsLoading && 
                    CamerasCollectionViewSource.View != null &&
                    CamerasCollectionViewSource.View.OfType<CameraViewModel>().Count() == 0;
            }
        }

        private string _emptyCamerasListMessage;
        public string EmptyCamerasListMessage
        {
            get
            {
                return _emptyCamerasListMessage;
            }
            set
            {
                SetField(ref _emptyCamerasListMessage, value, "EmptyCamerasListMessage");
            }
        }

        public bool IsFavoritesListEmpty
        {
            get
            {
                // Checks the favorites collection itself rather than its view, so filtering never
                // makes favorites look empty.
                return
                    !IsLoading &&
                    CamerasViewModel.FavoriteCameraViewModels.Count == 0;
            }
        }

        private string _emptyFavoritesListMessage;
        public string EmptyFavoritesListMessage
        {
            get
            {
                return _emptyFavoritesListMessage;
            }
            set
            {
                SetField(ref _emptyFavoritesListMessage, value, "EmptyFavoritesListMessage");
            }
        }

        #endregion // Camera and Cities List Status

        #region Sorting and Filtering

        private bool _isSorting;
        /// <summary>
        /// Set around UpdateSortDescription so the UI can show that sorting is in progress.
        /// </summary>
        public bool IsSorting
        {
            get { return _isSorting; }
            set { SetField(ref _isSorting, value, "IsSorting"); }
        }

        public bool IsSortingByProximity
        {
            get { return UserSettings.IsSortingByProximity; }
            set
            {
                // Persists the choice and then re-sorts the camera view, either by Distance or by
                // Camera.Name.
                if (UserSettings.IsSortingByProximity != value)
                {
                    UserSettings.IsSortingByProximity = value;

                    SaveUserSettings();

                    UpdateSortDescription();

                    OnPropertyChanged("IsSortingByProximity");
                }
            }
        }

        public bool IsFiltering
        {
            get { return UserSettings.IsFiltering; }
            set
            {
                if (UserSettings.IsFiltering != value)
                {
                    UserSettings.IsFiltering = value;
                    // Switching filtering on or off always discards the previous search text;
                    // UpdateFilter then removes the filter or keeps it off.
                    UserSettings.FilterText = null;

                    SaveUserSettings();

                    UpdateFilter();

                    OnPropertyChanged("IsFiltering");
                    OnPropertyChanged("FilterText");
                }
            }
        }

        public string FilterText
        {
            get { return UserSettings.FilterText; }
            set
            {
                if (UserSettings.FilterText != value)
                {
                    UserSettings.FilterText = value;

                    // Each accepted change is persisted and reapplied at once; UpdateFilter
                    // ignores changes that differ only in case or outer whitespace.
                    SaveUserSettings();

                    UpdateFilter();

                    OnPropertyChanged("FilterText");
                }
            }
        }

        #endregion // Sorting and Filtering

        #region Location

        public bool IsLocationAvailable 
        { 
            get { return _locationService.IsAvailable; } 
        }

        public string LocationStatusMessage
        {
            get
            {
                // Text appears only while tracking; with tracking off, or any other status, the
                // message is empty.
                if (IsTrackingLocation)
                {
                    switch (_locationService.Status)
                    {
                        case LocationStatus.Initializing:
                            return "gps: initializing";
                        case LocationStatus.NoData:
                            return "gps: no signal";
                        case LocationStatus.Ready:
                            return "gps: receiving";
                    }
                }

                return string.Empty;
            }
        }

        public bool AllowAccessToLocation
        {
            get { return UserSettings.AllowAccessToLocation; }
            set
            {
                if (UserSettings.AllowAccessToLocation != value)
                {
                    UserSettings.AllowAccessToLocation = value;
                    // Revoking access while tracking goes through IsTrackingLocation, which turns
                    // tracking off and saves; any other change is saved here.
                    if (!value && IsTrackingLocation)
                        IsTrackingLocation = false;
                    else
                        SaveUserSettings();
                }
            }
        }

        public bool IsTrackingLocation
        {
            get { return UserSettings.IsTrackingLocation; }
            set
            {
                if (UserSettings.IsTrackingLocation != value)
                {
                    // Enabling tracking without permission raises NeedAccessToLocation and keeps
                    // the old setting; the notifications below still fire so a bound toggle reads
                    // back the unchanged value.
                    if (!UserSettings.AllowAccessToLocation && value != false)
                    {
                        var handler = NeedAccessToLocation;
                        if (handler != null)
                            handler(this, EventArgs.Empty);
                    }
                    else
                    {
                        UserSettings.IsTrackingLocation = value;

                        // Stays true if no fix is Ready yet, so the first fix handled in
                        // LocationService_PropertyChanged becomes a loading jump.
                        _isStartingTracking = value;

                        _locationService.IsWatching = value;
                        if (value && _locationService.Status == LocationStatus.Ready)
                        {
                            // If we aren't waiting for GPS and have a location.
                            _isChangingLocationToTrack = true;
                            GoToLocation(_locationService.Location, isLoading: _isStartingTracking);
                            _isChangingLocationToTrack = false;
                            _isStartingTracking = false;
                        }

                        SaveUserSettings();
                    }

                    OnPropertyChanged("IsTrackingLocation");
                    OnPropertyChanged("IsTrackingLocationMessage");
                    OnPropertyChanged("LocationStatusMessage");
                }
            }
        }

        public string IsTrackingLocationMessage
        {
            get { return "locate me: " + (IsTrackingLocation ? "on" : "off"); }
        }

        public GeoCoordinate Location
        {
            // Converts the service's current position into a GeoCoordinate on each read.
            get { return _locationService.Location.ToGeoCoordinate(); }
        }

        public bool IsDisabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Last time the user moved the map while tracking; DateTime.MinValue lets tracking
        /// recenter immediately.
        /// </summary>
        private DateTime _timeOfLastUserUpdateToLocation = DateTime.MinValue;

        public void SetCurrentMapTargetLocation(GeoCoordinate center)
        {
            // Only user-driven moves during tracking pause GPS recentering for
            // TimeUntilTrackingResumes seconds; moves made by tracking itself are skipped through
            // _isChangingLocationToTrack.
            if (IsTrackingLocation && !_isChangingLocationToTrack)
            {
                _timeOfLastUserUpdateToLocation = DateTime.Now;
            }
        }

        #endregion // Location

        #region Map

        public GeoCoordinate CurrentMapLocation
        {
            get { return UserSettings.CurrentMapLocation.ToGeoCoordinate(); }
            set 
            {
                // A location set through the binding cancels any pending start-of-tracking jump
                // and never enters loading state.
                _isStartingTracking = false;
                GoToLocation(value.ToLatLong(), isLoading: false); 
            }
        }

        public double CurrentMapZoom
        {
            get { return UserSettings.CurrentMapZoom; }
            set
            {
                if (UserSettings.CurrentMapZoom != value)
                {
                    UserSettings.CurrentMapZoom = value;
                    // Zooming from 11 to 9 turns IsMapShowingCameras off, so the queued
                    // UpdateCameras sets CurrentMapBounds to null.
                    IsMapShowingCameras = value >= MapZoomThresholdToShowCameras;
                    ExecuteUpdateCameras(false);
                    OnPropertyChanged("CurrentMapZoom");
                }
            }
        }

        private bool _isMapShowingCameras;
        public bool IsMapShowingCameras
        {
            get { return _isMapShowingCameras; }
            set { SetField(ref _isMapShowingCameras, value, "IsMapShowingCameras"); }
        }

        /// <summary>
        /// Area the camera query covers, computed in UpdateCameras from map location and zoom; null
        /// while zoomed out.
        /// </summary>
        private LocationRect _currentMapBounds;
        public LocationRect CurrentMapBounds
        {
            get { return _currentMapBounds; }
            set { SetField(ref _currentMapBounds, value, "CurrentMapBounds"); }
        }

        #endregion

        #region General State

        /// <summary>
        /// Busy while at least one BeginServerAccess is unmatched.
        /// </summary>
        public bool IsAccessingServer { get { return _serverAccessCount > 0; } }

        private Screen _currentScreen;
        public Screen CurrentScreen
        {
            get
            {
                return _currentScreen;
            }
            set
            {
                // Leaving the map for another screen recalculates distances, since
                // UpdateCameraDistances skips its work while the map is shown.
                if (SetField(ref _currentScreen, value, "CurrentScreen") && value != Screen.Map)
                {
                    UpdateCameraDistances();
                }
            }
        }
        #endregion // General State

        #region Trial State

        private bool _isApplicationExpired;
        public bool IsApplicationExpired
        {
            get { return _isApplicationExpired; }
            set { SetField(ref _isApplicationExpired, value, "IsApplicationExpired"); }
        }

        /// <summary>
        /// Read from the license once at construction; IsTrialActive and IsApplicationExpired are
        /// filled in later by the trial query in Initialize.
        /// </summary>
        public bool IsTrialVersion { get; private set; }

        private bool _isTrialActive;
        public bool IsTrialActive
        {
            get { return _isTrialActive; }
            set { SetField(ref _isTrialActive, value, "IsTrialActive"); }
        }

        #endregion // Trial State

        #region User Settings

        /// <summary>
        /// Synchronous mode writes through the persistence service at once; the default wraps the
        /// same settings object in a PersistUserSettingsCommand queued through Execute.
        /// </summary>
        public void SaveUserSettings(bool synchronous = false)
        {
            if (synchronous)
            {
                var localDataPersistenceService = IoC.GetInstance<ILocalDataPersistenceService>();
                localDataPersistenceService.PersistUserSettings(UserSettings, false);
            }
            else
            {
                var command = new PersistUserSettingsCommand(UserSettings);
                Execute(command);
            }
        }

        #endregion // User Settings

        #region Private Methods

        /// <summary>
        /// Startup as an iterator of steps: nothing here runs until Execute enumerates it, and code
        /// after each yield continues only when the next step is requested. Authentication and
        /// trial checks come before downloads, states and cities before cameras, and collection
        /// Sources are assigned only once the data is loaded.
        /// </summary>
        private IEnumerable<IStep> Initialize()
        {
            Logger.Log("Initializing...");

            #region Start loading state.

            // Matched by the EndLoading that UpdateCameras performs below with callEndLoading
            // true.
            BeginLoading();

            #endregion // Start loading state.

            #region Migrate data

            if (UserSettings.ShouldMigrateLocalData)
            {
                yield return new MigrateDataCommand();
                // The flag is cleared once the migration step has been yielded and control
                // returns; it is written to storage with the next settings save.
                UserSettings.ShouldMigrateLocalData = false;
            }

            #endregion // Migrate data

            #region Check authentication

            foreach (var step in AuthenticationViewModel.Update())
                yield return step;

            Logger.Log("IsAuthenticated: {0}", AuthenticationViewModel.IsAuthenticated);

            #endregion // Check authentication

            #region Check trial

            if (IsTrialVersion)
            {
                var phoneId = GetPhoneId();

                var query = new TrialServerQuery(phoneId);
                yield return query;
                var response = query.Response;
                // A missing response or any error marks the trial inactive; only an
                // ApplicationExpiredException also flags the app as expired.
                if (response == null || response.Error != null)
                {
                    IsTrialActive = false;
                    IsApplicationExpired = (response != null && response.Error is ApplicationExpiredException);
                }
                else
                {
                    IsTrialActive = response.IsTrialActive;
                }
            }

            #endregion // Check trial

            #region Download state and city lists

            foreach (var step in StatesViewModel.Update())
                yield return step;
            // The empty-list message is refreshed after each stage, so an error from any stage
            // shows as soon as that stage ends.
            UpdateEmptyCamerasListMessage();
            foreach (var step in CitiesViewModel.Update())
                yield return step;
            UpdateEmptyCamerasListMessage();

            #endregion // Download state and city lists

            #region Initialize favorites

            foreach (var step in CamerasViewModel.InitializeFavorites())
                yield return step;
            UpdateEmptyCamerasListMessage();

            #endregion // Initialize favorites

            #region Initialize map and cameras
            
            foreach (var step in UpdateCameras(callEndLoading: true))
                yield return step;
            UpdateEmptyCamerasListMessage();

            #endregion // Initialize map and cameras

            #region Finish

            // From here on, map and zoom changes queue camera updates through
            // ExecuteUpdateCameras.
            _hasInitializedCameras = true;

            // Views exist only once a Source is assigned, so the earlier Refresh calls guarded by
            // null checks had nothing to refresh.
            StatesCollectionViewSource.Source = StatesViewModel.StateViewModels;
            CamerasCollectionViewSource.Source = CamerasViewModel.CameraViewModels;
            MapCamerasCollectionViewSource.Source = CamerasViewModel.CameraViewModels;
            FavoriteCamerasCollectionViewSource.Source = CamerasViewModel.FavoriteCameraViewModels;

            UpdateEmptyCamerasListMessage();

            // Restores the saved selection by WebId in whichever view IsIndexingFavorites points
            // to; if the camera is not in that view, nothing is selected.
            if (UserSettings.SelectedCameraId != null && SelectedCameraViewModel == null)
            {
                var cameraViewModel =
                    IndexingCollectionView
                        .OfType<CameraViewModel>()
                        .FirstOrDefault(c => c.Camera.WebId == UserSettings.SelectedCameraId);
                if (cameraViewModel != null)
                    SelectCamera(UserSettings.IsIndexingFavorites, cameraViewModel);
            }

            OnPropertyChanged("IsCitiesListLoading");
            OnPropertyChanged("IsCitiesListEmpty");

            #endregion // Finish
        }

        private static string GetPhoneId()
        {
            var result = DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];
            // Formats the id bytes as hexadecimal with the separators removed, so bytes 0x0A and
            // 0xFF become "0A-FF" and then "0AFF".
            return BitConverter.ToString(result).Replace("-", string.Empty);
        }

        public void BeginServerAccess()
        {
            // Only the move from 0 to 1 notifies, so nested accesses raise one change.
            _serverAccessCount++;
            if (_serverAccessCount == 1)
            {
                OnPropertyChanged("IsAccessingServer");
            }
        }

        public void EndServerAccess()
        {
            // Clamped at zero, so an unmatched call leaves the counter at zero instead of going
            // negative.
            _serverAccessCount = Math.Max(0, _serverAccessCount - 1);
            if (_serverAccessCount == 0)
            {
                OnPropertyChanged("IsAccessingServer");
            }
        }

        public void BeginLoading()
        {
            // Only the first of nested calls notifies every status property that depends on
            // IsLoading.
            _loadingCount++;
            if (_loadingCount == 1)
            {
                OnPropertyChanged("IsLoading");
                OnPropertyChanged("IsCitiesListLoading");
                OnPropertyChanged("IsCitiesListEmpty");
                OnPropertyChanged("IsCamerasListEmpty");
                OnPropertyChanged("IsFavoritesListEmpty");
            }
        }

        public void EndLoading()
        {
            // With two overlapping loads the count goes 2 to 1 with no notification, then 1 to 0,
            // which notifies all dependent properties.
            _loadingCount = Math.Max(0, _loadingCount - 1);
            if (_loadingCount == 0)
            {
                OnPropertyChanged("IsLoading");
                OnPropertyChanged("IsCitiesListLoading");
                OnPropertyChanged("IsCitiesListEmpty");
                OnPropertyChanged("IsCamerasListEmpty");
                OnPropertyChanged("IsFavoritesListEmpty");
            }
        }

        public void GoToCity(CityViewModel cityViewModel)
        {
            // Tracking is turned off so GPS does not pull the map away from the city, and
            // filtering is cleared so the city's cameras are not hidden.
            IsTrackingLocation = false;
            IsFiltering = false;

            GoToLocation(cityViewModel.Location.ToLatLong(), isLoading: true);
            // From zoom 8, GoToLocation has already set 12, so this assignment changes nothing;
            // from zoom 15, it zooms out to 12 and queues a second camera update without loading
            // state.
            CurrentMapZoom = MapZoomForCamerasInCity;
        }

        private void GoToLocation(LatLong location, bool isLoading)
        {
            // A move to the current location does nothing, not even entering loading state.
            if (UserSettings.CurrentMapLocation != location)
            {
                if (isLoading)
                {
                    BeginLoading();

                    // A loading jump from a zoomed-out map first zooms in to city level so that
                    // cameras will be shown.
                    if (!IsMapShowingCameras)
                    {
                        UserSettings.CurrentMapZoom = MapZoomForCamerasInCity;
                        IsMapShowingCameras = true;
                        OnPropertyChanged("CurrentMapZoom");
                    }
                }

                // Set before queuing so that UpdateCameras computes bounds from the new location.
                UserSettings.CurrentMapLocation = location;
                // Update cameras. If we were loading, we'll end it.
                if (!ExecuteUpdateCameras(callEndLoading: isLoading))
                {
                    // Otherwise, the update didn't use the queue so we'll end loading here.
                    if (isLoading)
                        EndLoading();
                }
                OnPropertyChanged("CurrentMapLocation");
            }
        }

        public void SelectCamera(bool isIndexingFavorites, CameraViewModel cameraViewModel)
        {
            // The list is switched first so IndexingCollectionView returns the matching view;
            // MoveCurrentTo then finds the camera's position in its sorted and filtered order.
            IsIndexingFavorites = isIndexingFavorites;
            SelectedCameraViewModel = cameraViewModel;

            var view = IndexingCollectionView;
            view.MoveCurrentTo(cameraViewModel);
            SelectedCameraIndex = view.CurrentPosition;

            SaveUserSettings();
        }

        public void SelectNextCamera()
        {
            // Wraps forward: with 5 cameras, index 4 goes to (4 + 1) % 5 = 0.
            SelectedCameraIndex = (SelectedCameraIndex + 1) % CollectionViewCount;
            SelectedCameraViewModel = IndexingCollectionView.OfType<CameraViewModel>().ElementAt(SelectedCameraIndex);

            SaveUserSettings();
        }

        public void SelectPreviousCamera()
        {
            // The count is added before subtracting so index 0 wraps to the last: with 5 cameras,
            // (0 + 5 - 1) % 5 = 4.
            SelectedCameraIndex = (SelectedCameraIndex + CollectionViewCount - 1) % CollectionViewCount;
            SelectedCameraViewModel = IndexingCollectionView.OfType<CameraViewModel>().ElementAt(SelectedCameraIndex);

            SaveUserSettings();
        }

        /// <summary>
        /// Applies city changes to their states, matched by state code; a city whose state code
        /// matches no state is ignored, and a null argument skips that half.
        /// </summary>
        public void ModifyCitiesInStates(IEnumerable<CityViewModel> cityViewModelsToRemove, IEnumerable<CityViewModel> cityViewModelsToAdd)
        {
            if (cityViewModelsToRemove != null)
            {
                foreach (var cityViewModel in cityViewModelsToRemove)
                {
                    var stateViewModel = StatesViewModel.StateViewModels.FirstOrDefault(s => s.State.Code == cityViewModel.City.StateCode);
                    if (stateViewModel != null)
                        stateViewModel.Remove(cityViewModel);
                }
            }
            if (cityViewModelsToAdd != null)
            {
                foreach (var cityViewModel in cityViewModelsToAdd)
                {
                    var stateViewModel = StatesViewModel.StateViewModels.FirstOrDefault(s => s.State.Code == cityViewModel.City.StateCode);
                    if (stateViewModel != null)
                        stateViewModel.InsertInOrder(cityViewModel);
                }
            }
            if (StatesCollectionViewSource.View != null)
            {
                // Refresh re-runs the state filter, so a state that gains its first city appears
                // and an emptied state disappears.
                StatesCollectionViewSource.View.Refresh();
            }

            OnPropertyChanged("IsCitiesListLoading");
            OnPropertyChanged("IsCitiesListEmpty");
        }

        private void StatesCollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            var item = e.Item as StateViewModel;
            e.Accepted = item != null && item.Count > 0;
        }

        private void LocationService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsAvailable":
                    // Location service changes are re-raised under this view model's own property
                    // names.
                    OnPropertyChanged("IsLocationAvailable");
                    break;
                case "Status":
                    OnPropertyChanged("LocationStatusMessage");
                    break;
                case "Location":
                    OnPropertyChanged("Location");
                    
                    // If we're tracking location,
                    if (UserSettings.IsTrackingLocation)
                    {
                        // And the user hasn't moved the map recently.
                        if ((DateTime.Now - _timeOfLastUserUpdateToLocation).TotalSeconds >= TimeUntilTrackingResumes)
                        {
                            _isChangingLocationToTrack = true;
                            // _isStartingTracking makes the first fix after enabling tracking a
                            // loading jump, and is then cleared.
                            GoToLocation(_locationService.Location, isLoading: _isStartingTracking);
                            _isChangingLocationToTrack = false;
                            _isStartingTracking = false;
                        }
                    }
                    break;
                case "IsWatching":
                    break;
            }
        }

        /// <summary>
        /// Returns whether an update was queued, so GoToLocation knows when it must end loading
        /// itself.
        /// </summary>
        private bool ExecuteUpdateCameras(bool callEndLoading)
        {
            if (_hasInitializedCameras)
            {
                Execute(UpdateCameras(callEndLoading));
                return true;
            }

            return false;
        }

        private IEnumerable<IStep> UpdateCameras(bool callEndLoading)
        {
            // Bounds are computed before the query steps so the camera update uses the current
            // location and zoom.
            CurrentMapBounds = 
                IsMapShowingCameras 
                    ? MapHelper.GetMapBounds(CurrentMapLocation, CurrentMapZoom)
                    : null;

            // The camera query steps finish before distances and the empty-list message are
            // updated.
            foreach (var step in CamerasViewModel.Update())
                yield return step;

            var now = DateTime.Now;
            // Starting from DateTime.MinValue makes the first pass always recalculate. The
            // timestamp advances even on the map screen, where UpdateCameraDistances does nothing;
            // leaving the map recalculates through CurrentScreen.
            if ((now - _timeOfLastCameraDistanceUpdate).TotalSeconds >= TimeBetweenCameraDistanceUpdates)
            {
                _timeOfLastCameraDistanceUpdate = now;
                UpdateCameraDistances();
            }

            if (callEndLoading)
                EndLoading();

            UpdateEmptyCamerasListMessage();
        }

        private DateTime _timeOfLastCameraDistanceUpdate = DateTime.MinValue;
        private void UpdateCameraDistances()
        {
            // Distances for both lists are recomputed only off the map screen. When sorting by
            // proximity the view is re-sorted, then SelectedCameraIndex is realigned with the
            // selected camera's new position, since indexes follow sorted order.
            if (CurrentScreen != Screen.Map)
            {
                foreach (var cameraViewModel in CamerasViewModel.CameraViewModels)
                {
                    cameraViewModel.UpdateDistance();
                }

                foreach (var cameraViewModel in CamerasViewModel.FavoriteCameraViewModels)
                {
                    cameraViewModel.UpdateDistance();
                }

                if (IsSortingByProximity && CamerasCollectionViewSource.View != null)
                {
                    Logger.Log(">>> Sorting cameras by distance.");
                    CamerasCollectionViewSource.View.Refresh();

                    if (!IsIndexingFavorites && SelectedCameraViewModel != null)
                    {
                        CamerasCollectionViewSource.View.MoveCurrentTo(SelectedCameraViewModel);
                        SelectedCameraIndex = CamerasCollectionViewSource.View.CurrentPosition;
                    }
                }
            }
        }

        private void UpdateSortDescription()
        {
            // Replaces the single sort rule on the camera view with Distance or Camera.Name,
            // refreshing only once the view exists.
            IsSorting = true;

            SortDescription sortDescription;
            if (IsSortingByProximity)
            {
                sortDescription = new SortDescription("Distance", ListSortDirection.Ascending);
            }
            else
            {
                sortDescription = new SortDescription("Camera.Name", ListSortDirection.Ascending);
            }

            CamerasCollectionViewSource.SortDescriptions.Clear();
            CamerasCollectionViewSource.SortDescriptions.Add(sortDescription);
            if (CamerasCollectionViewSource.View != null)
                CamerasCollectionViewSource.View.Refresh();

            IsSorting = false;
        }

        private void UpdateFilter()
        {
            // Search text is normalized: "  Main St " becomes "main st", and blank or
            // whitespace-only text becomes null, meaning no filter.
            string newFilter = FilterText != null ? FilterText.Trim().ToLower() : null;
            if (string.IsNullOrEmpty(newFilter))
                newFilter = null;

            // The handler stays attached only while a filter exists: null to text adds it, text to
            // null removes it, and text to other text keeps it and refreshes. _actualFilterText is
            // set before attaching so the handler reads the new value.
            if (_actualFilterText != newFilter)
            {
                // Started using a filter.
                if (_actualFilterText == null && newFilter != null)
                {
                    _actualFilterText = newFilter;

                    CamerasCollectionViewSource.Filter += CamerasCollectionViewSource_Filter;
                }
                // Stopped filtering.
                else if (_actualFilterText != null && newFilter == null)
                {
                    _actualFilterText = newFilter;

                    CamerasCollectionViewSource.Filter -= CamerasCollectionViewSource_Filter;
                }
                // Updated the filter.
                else
                {
                    _actualFilterText = newFilter;

                    if (CamerasCollectionViewSource.View != null)
                        CamerasCollectionViewSource.View.Refresh();
                }

                UpdateEmptyCamerasListMessage();
            }
        }

        private void UpdateEmptyCamerasListMessage()
        {
            // Messages are chosen in order: any server error first, then cameras present but all
            // filtered out, then a zoomed-out map, then no cameras nearby. They are rewritten only
            // while a list is empty; otherwise the previous text stays.
            if (IsCamerasListEmpty)
            {
                if (StatesViewModel.Error != null ||
                    CitiesViewModel.Error != null ||
                    CamerasViewModel.Error != null)
                {
                    EmptyCamerasListMessage = "Cannot get data from server.";
                }
                else if (CamerasViewModel.CameraViewModels.Count() > 0)
                {
                    EmptyCamerasListMessage = "No cameras match your search.";
                }
                else if (!IsMapShowingCameras)
                {
                    EmptyCamerasListMessage = "To display cameras, choose a city or zoom in on the map.";
                }
                else
                {
                    EmptyCamerasListMessage = "There are no cameras near the current map location.";
                }
            }

            if (IsFavoritesListEmpty)
            {
                if (CamerasViewModel.FavoritesError != null)
                {
                    EmptyFavoritesListMessage = "Cannot get data from server.";
                }
                else
                {
                    EmptyFavoritesListMessage = "You have no favorites.";
                }
            }

            // Both flags are re-notified on every call because loading, filtering or new data can
            // change them.
            OnPropertyChanged("IsCamerasListEmpty");
            OnPropertyChanged("IsFavoritesListEmpty");
        }

        /// <summary>
        /// Trimmed, lower-cased search text read by CamerasCollectionViewSource_Filter; null
        /// whenever no filter handler is attached.
        /// </summary>
        private string _actualFilterText;
        private void CamerasCollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            var item = e.Item as CameraViewModel;
            // Case-insensitive substring match: "Main St & 5th" lower-cased contains "main st", so
            // it is accepted.
            e.Accepted = item != null && item.Camera.Name.ToLower().IndexOf(_actualFilterText) >= 0;
        }

        #endregion // Private Methods

        public void Shutdown()
        {
            // Stops every timer held by the timer service.
            IoC.GetInstance<ITimerService>().StopAllTimers();
        }
    }
}
