/*
 * StateViewModel holds the CityViewModel items for one State, keyed by the state's name, and
 * inserts each city at its alphabetical position. CityViewModel wraps a City and exposes it as an
 * IPlace for MapPushpinLayer, raising Location and IsDisabled changes whenever City is set so a
 * shown pushpin moves.
 */
using System;
using System.Linq;

using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Controls;
using LanvoRa.TrafficCams.Helpers;

namespace LanvoRa.TrafficCams.ViewModels
{
    public class StateViewModel : ViewModelCollectionBase<CityViewModel>
    {
        #region Fields

        private State _state;

        #endregion // Fields

        #region Properties

        public State State
        {
            get { return _state; }
            set
            {
                // Reference comparison; Key is raised too because it is derived from State.
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged("State");
                    OnPropertyChanged("Key");
                }
            }
        }

        /// <summary>
        /// Reads State.Name, so it throws while State is null.
        /// </summary>
        public string Key
        {
            get { return State.Name; }
        }

        public StatesViewModel Parent
        {
            get { return (StatesViewModel)base.Parent; }
        }

        #endregion // Properties

        #region Methods

        #region Constructor

        public StateViewModel(StatesViewModel parent, State state)
            : base(parent)
        {
            State = state;
        }

        #endregion // Constructor

        #region InsertInOrder()

        /// <summary>
        /// The index is the count of cities whose names sort strictly before, ignoring case; e.g.
        /// with Austin, dallas and Houston, El Paso gets index 2. Order holds only if the list is
        /// already sorted.
        /// </summary>
        public void InsertInOrder(CityViewModel cityViewModel)
        {
            int index = this.Count(c => String.Compare(c.City.Name, cityViewModel.City.Name, StringComparison.OrdinalIgnoreCase) < 0);

            Insert(index, cityViewModel);
        }

        #endregion // InsertInOrder()

        #endregion // Methods
    }

    public class CityViewModel : ViewModelBase, IPlace
    {
        #region Fields

        private City _city;

        #endregion // Fields

        #region Properties

        public City City
        {
            get { return _city; }
            set
            {
                // Location and IsDisabled are raised after SetField on every set, because both are
                // derived from City.
                SetField("City", ref _city, value);
                OnPropertyChanged("Location");
                OnPropertyChanged("IsDisabled");
            }
        }

        public System.Device.Location.GeoCoordinate Location
        {
            // Converted from City.Location on every read, not cached.
            get { return MapHelper.ToGeoCoordinate(City.Location); }
        }

        public bool IsDisabled
        {
            get { return City.IsDisabled; }
        }

        public CitiesViewModel Parent
        {
            get { return (CitiesViewModel)base.Parent; }
        }

        #endregion // Properties

        #region Methods

        #region Constructor

        public CityViewModel(CitiesViewModel parent, City city)
            : base(parent)
        {
            City = city;
        }

        #endregion // Constructor

        #endregion // Methods
    }
}
