/*
 * Holds the location state shared by location services and raises PropertyChanged when a value
 * really changes, while derived classes feed in the values through protected setters. Setting
 * IsWatching is the one public switch: it calls the derived Start or Stop and only then records
 * the new value and notifies listeners. Subclasses supply only the start and stop behaviour and
 * the readings.
 */
using System.Windows;
using System.Device.Location;
using LanvoRa.TrafficCams.Backend.Services.Location;
using System.ComponentModel;

namespace LanvoRa.TrafficCams.Services.Location
{
    public abstract class LocationServiceBase : ILocationService, INotifyPropertyChanged
    {
        private bool _isAvailable;
        /// <summary>
        /// Begins as Initializing until a derived class reports otherwise.
        /// </summary>
        private LocationStatus _status = LocationStatus.Initializing;
        private LanvoRa.TrafficCams.Backend.Models.LatLong _location;        
        private bool _isWatching;

        public bool IsAvailable
        {
            get { return _isAvailable; }
            protected set
            {
                if (_isAvailable != value)
                {
                    _isAvailable = value;
                    OnPropertyChanged("IsAvailable");
                }
            }
        }

        public LocationStatus Status
        {
            get { return _status; }
            protected set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public LanvoRa.TrafficCams.Backend.Models.LatLong Location
        {
            get { return _location; }
            protected set
            {
                // This is a reference comparison unless LatLong defines equality, so each new
                // instance raises the event.
                if (_location != value)
                {
                    _location = value;
                    OnPropertyChanged("Location");
                }                
            }
        }

        public bool IsWatching
        {
            get { return _isWatching; }
            set
            {
                if (_isWatching != value)
                {
                    // Start or Stop runs before the field is updated, so if it throws, IsWatching
                    // keeps its old value and no event is raised.
                    if (value)
                    {
                        Start();
                    }
                    else
                    {
                        Stop();
                    }
                    _isWatching = value;
                    OnPropertyChanged("IsWatching");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The copy into a local keeps the null check and the call on the same delegate, even
            // if a handler is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) 
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected abstract void Start();

        protected abstract void Stop();
    }
}
