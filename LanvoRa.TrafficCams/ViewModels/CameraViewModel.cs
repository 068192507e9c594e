/*
 * Wraps one backend Camera for data binding and turns its fields into display text: a status line,
 * a distance line in miles, a refresh line, and the thumbnail and full image URIs. Setting Camera
 * raises change notifications for every property derived from it. Distance is held apart and
 * changes only when UpdateDistance runs. UpdateDistance and the image URIs reach up through
 * Parent, a CamerasViewModel, and its Parent, a MainViewModel, for the current map location and
 * the AuthenticationViewModel.
 */
using System;
using System.Device.Location;
using System.Windows;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Helpers;
using LanvoRa.TrafficCams.Controls;
using Microsoft.Phone.Controls.Maps;

namespace LanvoRa.TrafficCams.ViewModels
{
	/// <summary>
	/// The ViewModel for one camera
	/// </summary>
	public class CameraViewModel : ViewModelBase, IPlace
	{
		#region Private fields

		private Camera _camera;
		private bool _isFavorite;
		private bool _isChecked;
		private double? _distance;

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the camera.
		/// </summary>
		public Camera Camera
		{
			get { return _camera; }
			set
			{
				// Dependents are notified only when SetField reports a change. Distance is not in
				// the list because it comes from the map location, not the camera.
				if (SetField(() => Camera, ref _camera, value))
				{
					OnPropertyChanged(() => Location);
					OnPropertyChanged(() => IsDisabled);
					OnPropertyChanged(() => StatusMessage);
					OnPropertyChanged(() => DistanceMessage);
					OnPropertyChanged(() => DistanceStatusMessage);
					OnPropertyChanged(() => RefreshMessage);
					OnPropertyChanged(() => HalfImageUri);
					OnPropertyChanged(() => FullImageUri);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="CameraViewModel"/> is favorite.
		/// </summary>
		/// <value>
		/// <c>true</c> if this <see cref="CameraViewModel"/> is favorite; otherwise, <c>false</c>.
		/// </value>
		public bool IsFavorite
		{
			get { return _isFavorite; }
			set { SetField(() => IsFavorite, ref _isFavorite, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="CameraViewModel"/> is checked.
		/// </summary>
		/// <value>
		/// <c>true</c> if this <see cref="CameraViewModel"/> is checked; otherwise, <c>false</c>.
		/// </value>
		public bool IsChecked
		{
			get { return _isChecked; }
			set { SetField(() => IsChecked, ref _isChecked, value); }
		}

		/// <summary>
		/// Gets the camera status message.
		/// </summary>
		public string StatusMessage
		{
			get
			{
				if (Camera != null)
				{
					// A disabled camera shows the unavailable notice whatever its orientation
					// holds.
					if (Camera.IsDisabled)
						return "This camera is temporarily unavailable";

					//New-style messaging based on orientation model data
					var statusMessage = Camera.Orientation;

					// The eight compass names gain a prefix, so "North" becomes "Traffic closest
					// to camera is traveling North". "Median" is replaced outright, and any other
					// orientation text passes through unchanged.
					switch (statusMessage)
					{
						case "East":
						case "West":
						case "North":
						case "South":
						case "Northeast":
						case "Northwest":
						case "Southeast":
						case "Southwest":
							statusMessage = "Traffic closest to camera is traveling " + statusMessage;
							break;
						case "Median":
							statusMessage = "Camera is located in the median";
							break;
					}

					return statusMessage.TrimToNull();
				}

				return null;
			}
		}

		public string DistanceMessage
		{
			get
			{
				var distance = Distance;
				if (!distance.HasValue)
					return null;

				// The "0.#" format keeps at most one decimal place, so 2.46 shows as "2.5 mi away"
				// and 3.0 shows as "3 mi away".
				return string.Format("{0:0.#} mi away", Distance.Value);
			}
		}

		public string DistanceStatusMessage
		{
			get
			{
				var statusMessage = StatusMessage;
				var distanceMessage = DistanceMessage;

				// With both parts the distance comes first, as in "2.5 mi away - Camera is located
				// in the median". With one part only that part is returned, and with neither the
				// result is null.
				if (statusMessage != null)
				{
					if (distanceMessage != null)
					{
						return distanceMessage + " - " + statusMessage;
					}
					else
						return statusMessage;
				}
				else
					return distanceMessage;
			}
		}

		public string RefreshMessage
		{
			get
			{
				// RefreshRate is read as milliseconds, so 60000 becomes a one-minute TimeSpan
				// before formatting. A rate of zero or below yields null.
				if (Camera.RefreshRate > 0)
					return "Refreshes every " + TimeSpan.FromMilliseconds(Camera.RefreshRate).FormatTimeSpan();

				return null;
			}
		}

		public GeoCoordinate Location
		{
			get { return Camera.Location.ToGeoCoordinate(); }
		}

		public bool IsDisabled
		{
			get { return Camera.IsDisabled; }
		}

		/// <summary>
		/// Latitude plus a quarter of longitude gives one number for ordering. For latitude 47.6
		/// and longitude -122.3 the key is 47.6 - 30.575 = 17.025.
		/// </summary>
		public double MapSortKey 
		{
            get
            {
                return Camera.Location.Latitude + (0.25 * Camera.Location.Longitude);
            }
		}

		public double? Distance
		{
			get { return _distance; }
			private set
			{
				// The two distance texts are notified after SetField whether or not the value
				// changed.
				SetField(() => Distance, ref _distance, value);
				OnPropertyChanged(() => DistanceMessage);
				OnPropertyChanged(() => DistanceStatusMessage);
			}
		}

		/// <summary>
		/// Gets the half-size image's uri
		/// </summary>
		public Uri HalfImageUri
		{
			get
			{
				// AuthenticationViewModel, two levels up, builds the URI from the camera's WebId.
				// The result is null while no camera is set.
				return Camera != null
					? Parent.Parent.AuthenticationViewModel.GetThumbnailUri(Camera.WebId)
					: null;
			}
		}

		/// <summary>
		/// Gets the full-size image's uri
		/// </summary>
		public Uri FullImageUri
		{
			get
			{
				return Camera != null
					? Parent.Parent.AuthenticationViewModel.GetImageUri(Camera.WebId)
					: null;
			}
		}

		/// <summary>
		/// Gets the parent.
		/// </summary>
		public new CamerasViewModel Parent
		{
			get { return (CamerasViewModel)base.Parent; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CameraViewModel"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="camera">The camera.</param>
		public CameraViewModel(CamerasViewModel parent, Camera camera)
			: base(parent)
		{
			// Camera is set before UpdateDistance because UpdateDistance reads Location, which
			// reads Camera.
			Camera = camera;

			UpdateDistance();
		}

		#endregion

		/// <summary>
		/// Measures from MainViewModel.CurrentMapLocation to this camera. Nothing else here
		/// recomputes Distance, so the distance text keeps its last value until this runs again.
		/// </summary>
		public void UpdateDistance()
		{
			MainViewModel mainViewModel = Parent.Parent;
			GeoCoordinate currentLocation = mainViewModel.CurrentMapLocation;
			GeoCoordinate cameraLocation = this.Location;

			Distance = MapHelper.DistanceInMiles(currentLocation, cameraLocation);
		}
	}
}
