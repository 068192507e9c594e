/*
 * Keeps the list of traffic cameras shown for the current map area and the user's ordered list of
 * favorite cameras. Update is a step sequence that asks the server for cameras within a radius
 * around the map center, but only when the view has moved or the data is near expiry. Each result
 * goes through the CamerasInfo setter, which rebuilds CameraViewModels and schedules the next
 * Update at the data's expiration date. Favorites are loaded from local storage, resolved to
 * cameras through the server, and saved again after every add, remove or reorder. Camera view
 * models are reused between the two lists, so one camera keeps one IsFavorite state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Linq;
using System.Windows;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Backend.LocalQueries;
using LanvoRa.TrafficCams.Backend.Backend.PersistCommands;
using LanvoRa.TrafficCams.Backend.Backend.ServerQueries;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Helpers;

namespace LanvoRa.TrafficCams.ViewModels
{
    public class CamerasViewModel : ViewModelBase
    {
        /// <summary>
        /// Center and radius in miles of the last server query; a null location or zero radius
        /// makes NeedsUpdating return true and forces the next query.
        /// </summary>
        private GeoCoordinate _lastQueryLocation;
        private int _lastQueryRadius;
        private bool _isUpdating;
        private CamerasInfo _camerasInfo;

        #region Observable Properties

        public bool IsUpdating
        {
            get { return _isUpdating; } 
            private set { SetField("IsUpdating", ref _isUpdating, value); }
        }

        private MainViewModel MainViewModel
        {
            get { return Parent; }
        }
        
        #endregion

        public CamerasViewModel(MainViewModel parent)
            : base(parent)
        {
            CameraViewModels = new ObservableCollection<CameraViewModel>();
            Favorites = new List<Favorite>();
            FavoriteCameraViewModels = new ObservableCollection<CameraViewModel>();
        }

        public CamerasInfo CamerasInfo
        {
            get { return _camerasInfo; }
            private set
            {
                // SetField returns true only when the value changed, so assigning the same
                // instance again neither rebuilds the list nor schedules another update.
                if (SetField("CamerasInfo", ref _camerasInfo, value))
                {
                    if (value == null)
                    {
                        CameraViewModels.Clear();
                        return;
                    }

                    // Cameras located at (0,0) are left out of the visible list.
                    var zero = new LatLong(0, 0);
                    var items = value.Cameras.Where(c => c.Location != zero);             
                  
                    // Matches existing view models by WebId and assigns the new Camera to them;
                    // new items reuse a favorite's view model when one exists, so both lists share
                    // that instance.
                    UpdateViewModelList(items, CameraViewModels, 
                        (item1, item2) => item1.WebId == item2.Camera.WebId,
                        (item1, item2) => item2.Camera = item1,
                        (item1, item2) => item2.Camera == item1,
                        item => FavoriteCameraViewModels.FirstOrDefault(cvm => cvm.Camera.WebId == item.WebId) ??  new CameraViewModel(this, item),
                        new List<CameraViewModel>(), new List<CameraViewModel>());

                    // Update() is an iterator, so nothing in it runs here; its steps start only
                    // when ExecuteAt enumerates it at the expiration time.
                    ExecuteAt(value.ExpirationDate, Update());
                }
            }
        }

        public Exception Error { get; private set; }
        public Exception FavoritesError { get; private set; }

        public ObservableCollection<CameraViewModel> CameraViewModels { get; private set; }
        public List<Favorite> Favorites { get; private set; }
        public ObservableCollection<CameraViewModel> FavoriteCameraViewModels { get; private set; } 

        public new MainViewModel Parent
        {
            get { return (MainViewModel)base.Parent; }
        }

        /// <summary>
        /// Step sequence: each yielded query runs before the code after its yield continues, so
        /// Response is filled by the time it is read.
        /// </summary>
        public IEnumerable<IStep> InitializeFavorites()
        {
            FavoritesLocalQuery query = new FavoritesLocalQuery();
            yield return query;
            IEnumerable<Favorite> favorites = query.Response;
            Favorites = favorites != null ? favorites.ToList() : new List<Favorite>();
            Logger.Log("=== InitializeFavorites: read {0} favorites", Favorites.Count);

            foreach (var f in Favorites)
                Logger.Log("    web ID: {0}", f.WebId);

            if (Favorites.Count > 0)
            {
                var ids = Favorites.Select(f => f.WebId);
                var camerasByIdQuery = new CamerasByIdServerQuery(ids);
                yield return camerasByIdQuery;
                FavoritesError = camerasByIdQuery.Response.Error;                
                if (camerasByIdQuery.Response.Cameras != null) foreach (var c in camerasByIdQuery.Response.Cameras)
                {
                    // Reuses the camera's view model from the visible list when present, so
                    // marking it a favorite also shows in the map list.
                    var cameraViewModel = CameraViewModels.FirstOrDefault(cvm => cvm.Camera.WebId == c.WebId) ?? new CameraViewModel(this, c);
                    cameraViewModel.IsFavorite = true;

                    // Server results may arrive in any order; the insertion index keeps the
                    // favorites list in the saved order.
                    int index = FindFavoriteInsertionIndex(c.WebId);
                    FavoriteCameraViewModels.Insert(index, cameraViewModel);
                }
            }
        }

        /// <summary>
        /// New favorites go to the end of the list; a null argument is ignored.
        /// </summary>
        public void AddFavorite(CameraViewModel cameraViewModel)
        {
            if (cameraViewModel != null)
            {
                cameraViewModel.IsFavorite = true;
                
                FavoriteCameraViewModels.Add(cameraViewModel);
                SaveFavorites();
            }
        }

        public void RemoveFavorite(CameraViewModel cameraViewModel)
        {
            cameraViewModel.IsFavorite = false;
            // Clearing IsChecked means a removed camera no longer counts in the Can... checks.
            cameraViewModel.IsChecked = false;
            FavoriteCameraViewModels.Remove(cameraViewModel);
            SaveFavorites();
        }

        public void MoveCheckedFavoriteUp()
        {
            if (CanMoveFavoriteUp())
            {
                // Checked items are moved top to bottom. CanMoveFavoriteUp rejects the case where
                // the first item is checked, so a checked block moves as a unit: [A, B*, C*]
                // becomes [B, A, C], then [B, C, A].
                var checkedItems = FavoriteCameraViewModels.Where(c => c.IsChecked).ToList();
                foreach (var cameraViewModel in checkedItems)
                {
                    int index = FavoriteCameraViewModels.IndexOf(cameraViewModel);
                    if (index > 0)
                    {
                        FavoriteCameraViewModels.RemoveAt(index);
                        FavoriteCameraViewModels.Insert(index - 1, cameraViewModel);
                    }
                }

                SaveFavorites();
            }            
        }

        public void MoveCheckedFavoriteDown()
        {
            if (CanMoveFavoriteDown())
            {
                // Reversed so the lowest checked item moves first and adjacent checked items do
                // not swap with each other.
                var checkedItems = FavoriteCameraViewModels.Where(c => c.IsChecked).Reverse().ToList();
                foreach (var cameraViewModel in checkedItems)
                {
                    int index = FavoriteCameraViewModels.IndexOf(cameraViewModel);
                    if (index >= 0 && index < FavoriteCameraViewModels.Count - 1)
                    {
                        FavoriteCameraViewModels.RemoveAt(index);
                        FavoriteCameraViewModels.Insert(index + 1, cameraViewModel);
                    }
                }

                SaveFavorites();
            }            
        }

        public bool CanDeleteFavorite()
        {
            return FavoriteCameraViewModels.Any(c => c.IsChecked);
        }

        public bool CanMoveFavoriteUp()
        {
            var anyChecked = FavoriteCameraViewModels.Any(c => c.IsChecked);
            // The && stops before the indexer when nothing is checked, so an empty list is never
            // indexed.
            return anyChecked && !FavoriteCameraViewModels[0].IsChecked;
        }

        public bool CanMoveFavoriteDown()
        {
            var count = FavoriteCameraViewModels.Count;
            var anyChecked = FavoriteCameraViewModels.Any(c => c.IsChecked);
            return anyChecked && !FavoriteCameraViewModels[count - 1].IsChecked;
        }

        public void SaveFavorites()
        {
            // Rebuilt from the on-screen order, so the saved order always matches the list after
            // any move.
            Favorites = new List<Favorite>();
            foreach (var cameraViewModel in FavoriteCameraViewModels)
            {
                Favorites.Add(new Favorite(cameraViewModel.Camera.WebId));
            }

            var persist = new PersistFavoritesCommand(Favorites);
            Execute(persist);
        }

        /// <summary>
        /// Walks the saved Favorites order and counts the ones already shown in that order at the
        /// front of FavoriteCameraViewModels. For example, with saved [A, B, C] and shown [A, C], B
        /// gets index 1. Returns -1 if webId is not a saved favorite.
        /// </summary>
        private int FindFavoriteInsertionIndex(string webId)
        {
            int i = 0;
            foreach (var f in Favorites)
            {
                if (f.WebId == webId)
                    return i;
                
                if (i < FavoriteCameraViewModels.Count)
                {
                    var favoriteCameraViewModel = FavoriteCameraViewModels[i];
                    if (f.WebId == favoriteCameraViewModel.Camera.WebId)
                        i++;
                }
            }

            return -1;
        }

        public IEnumerable<IStep> Update()
        {
            // The IsUpdating flag stops a scheduled run from overlapping one that is already in
            // progress.
            if (IsUpdating || !NeedsUpdating())
                yield break;

            IsUpdating = true;

            CamerasInfo camerasInfo = null;
          
            if (camerasInfo == null || camerasInfo.ExpirationDate - TimeSpan.FromSeconds(30) < DateTime.Now)
            {
                _lastQueryLocation = Parent.CurrentMapLocation;
                var bounds = MainViewModel.CurrentMapBounds;
                var corners = new[] { bounds.Northwest, bounds.Northeast, bounds.Southwest, bounds.Southeast };
                // The radius is twice the farthest map corner's distance from the center, rounded,
                // and at least 1. A corner 3.2 miles away gives 6.
                _lastQueryRadius = Math.Max(1, (int)Math.Round(2 * corners.Max(corner => MapHelper.DistanceInMiles(corner, _lastQueryLocation))));

                // Begin and End are paired around the query, with the query step yielded between
                // them.
                MainViewModel.BeginServerAccess();
                var query = new CamerasServerQuery(_lastQueryLocation.ToLatLong(), _lastQueryRadius);
                yield return query;
                MainViewModel.EndServerAccess();

                camerasInfo = query.Response;
            }

            if (camerasInfo == null || camerasInfo.Error == null)
            {                
                Error = null;
                // A null result clears the camera list; a good one rebuilds it and schedules the
                // next refresh.
                CamerasInfo = camerasInfo;
            }
            else if (camerasInfo.Error is Services.DataAccess.ApplicationExpiredException)
            {
                Error = camerasInfo.Error;
                CamerasInfo = null;
                // After an expired-application error, no refresh is scheduled.
                MainViewModel.IsApplicationExpired = true;
            }
            else
            {                
                // Forgetting the last query makes the next NeedsUpdating return true; a retry is
                // scheduled for the error result's expiration date.
                _lastQueryLocation = null;
                _lastQueryRadius = 0;
                Error = camerasInfo.Error;
                ExecuteAt(camerasInfo.ExpirationDate, Update());
            }

            IsUpdating = false;
        }

        /// <summary>
        /// Returns true when there is no prior query, when the data expires within 30 seconds, or
        /// when any visible corner lies beyond 90% of the queried radius. With radius 6 the limit
        /// is 5.4 miles. Returns false while the map bounds are unknown.
        /// </summary>
        private bool NeedsUpdating()
        {
            var bounds = MainViewModel.CurrentMapBounds;
            if (bounds == null) return false;
            if (_lastQueryLocation == null || _lastQueryRadius == 0) return true;
            if (CamerasInfo != null && (CamerasInfo.ExpirationDate - TimeSpan.FromSeconds(30) < DateTime.Now)) return true;

            var distanceThreshold = 0.9 * _lastQueryRadius;
            var corners = new[] { bounds.Northwest, bounds.Northeast, bounds.Southwest, bounds.Southeast };
            if (corners.Any(corner => MapHelper.DistanceInMiles(corner, _lastQueryLocation) > distanceThreshold)) return true;

            return false;

        }
    }
}
