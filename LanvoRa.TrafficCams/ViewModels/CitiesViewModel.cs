using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Backend.LocalQueries;
using LanvoRa.TrafficCams.Backend.Backend.PersistCommands;
using LanvoRa.TrafficCams.Backend.Backend.ServerQueries;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Services.DataAccess;

namespace LanvoRa.TrafficCams.ViewModels
{
    public class CitiesViewModel : ViewModelBase
    {
        private bool _isInitialized;
        private bool _isUpdating;
        private CitiesInfo _citiesInfo;

        public new MainViewModel Parent
        {
            get { return (MainViewModel) base.Parent; }
        }

        public bool IsUpdating
        {
            get { return _isUpdating; }
            private set { SetField("IsUpdating", ref _isUpdating, value); }
        }

        public CitiesInfo CitiesInfo
        {
            get { return _citiesInfo; }
            private set
            {
                if (SetField("CitiesInfo", ref _citiesInfo, value))
                {
                    LatLong zero = new LatLong(0d, 0d);

                    // Without info, as when the application has expired, every city is removed.
                    var cities = (value != null ? value.Cities : new City[0])
                        .Where(c => c.Location != zero && c.StateCode != "U");

                    var removedCities = new List<CityViewModel>();
                    var newCities = new List<CityViewModel>();

                    UpdateViewModelList(
                        cities,
                        CityViewModels,
                        (item1, item2) => item1.Code == item2.City.Code,
                        (item1, item2) => item2.City = item1,
                        (item1, item2) => item2.City == item1,
                        item => new CityViewModel(this, item),
                        removedCities,
                        newCities);

                    Parent.ModifyCitiesInStates(removedCities, newCities);

                    if (value != null)
                    {
                        ExecuteAt(value.ExpirationDate, Update());
                    }
                }
            }
        }

        public Exception Error { get; private set; }

        public ObservableCollection<CityViewModel> CityViewModels { get; private set; }
        
        public CitiesViewModel(MainViewModel parent)
       : base(parent)
        {
            CityViewModels = new ObservableCollection<CityViewModel>();
        }

        public IEnumerable<IStep> Update()
        {
            IsUpdating = true;

            CitiesInfo newCitiesInfo = null;

            if (!_isInitialized)
            {
                // Not only is it not necessary to query the local database for the
                // states if the web service is up and available, but it actually results
                // in a multithreading exception to do so, apparently due to a
                // Silverlight threading bug.

                _isInitialized = true;

                CitiesLocalQuery localQuery = new CitiesLocalQuery();
                yield return localQuery;

                newCitiesInfo = localQuery.Response;
            }

            if (newCitiesInfo == null || newCitiesInfo.ExpirationDate < DateTime.Now)
            {
                // Either initialization hasn't yet taken place because the local query
                // contained nothing, or else the data loaded from the local database has
                // expired, and so it's time to reach out to the server.

                Parent.BeginServerAccess();

                CitiesServerQuery serverQuery = new CitiesServerQuery();
                yield return serverQuery;

                Parent.EndServerAccess();

                newCitiesInfo = serverQuery.Response;

                if (newCitiesInfo == null || newCitiesInfo.Error == null)
                {
                    // We only store in the local db if there weren't any errors.

                    PersistCitiesCommand persistCommand =
                        new PersistCitiesCommand(newCitiesInfo);

                    yield return persistCommand;
                }
            }

            if (newCitiesInfo == null || newCitiesInfo.Error == null)
            {
                Error = null;
                CitiesInfo = newCitiesInfo;
            }
            else
            {
                // Show the error regardless; leaving it null would indicate that the
                // data was frozen from last attempt, which is proved false when
                // the application expired.

                Error = newCitiesInfo.Error;

                if (newCitiesInfo.Error is ApplicationExpiredException)
                {
                    // If we've expired, it's no longer right to keep showing the data
                    // from the last update.

                    CitiesInfo = null;
                    Parent.IsApplicationExpired = true;
                }
                else
                {
                    // On error, just wait to try again until previously scheduled
                    // expiration time.
                    ExecuteAt(newCitiesInfo.ExpirationDate, Update());
                }
            }

            IsUpdating = false;
        }
    }
}
