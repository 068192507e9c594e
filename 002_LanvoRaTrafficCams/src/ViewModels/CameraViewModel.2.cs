/*
 * Presents one backend Camera to bindings as display text: its status from the disabled flag or
 * orientation, its distance in miles, its refresh interval, and its thumbnail and full image URIs.
 * Assigning Camera notifies every property computed from it. Distance is stored on its own and is
 * refreshed only by UpdateDistance. UpdateDistance and the URI properties walk Parent
 * (CamerasViewModel) and then Parent.Parent (MainViewModel) to reach the map location and the
 * AuthenticationViewModel.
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
	/// The ViewModel for <see cref="CameraViewModel"/>
	/// </summary>
	public class CameraViewModel : ViewModelBase, IPlace
	{
		#region Private fields

		private LanvoRa.TrafficCams.Backend.Models.Camera _camera;
		private bool _isFavorite;
		private bool _isChecked;
		private double? _distance;

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the camera.
		/// </summary>
		public LanvoRa.TrafficCams.Backend.Models.Camera Camera
		{
			get { return _camera; }
			set
			{
				// Notifications go out only when SetField reports a new value. Distance is left
				// out because it depends on the map location.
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
					// The unavailable notice takes precedence over any orientation text.
					if (Camera.IsDisabled)
						return "This camera is temporarily unavailable";

					//New-style messaging based on orientation model data
					var statusMessage = Camera.Orientation;

					// Compass names are prefixed, so "Southwest" reads "Traffic closest to camera
					// is traveling Southwest". "Median" gets its own sentence, and unmatched text
					// is returned as it came.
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

				// "0.#" rounds to one decimal and drops a trailing zero: 0.04 gives "0 mi away"
				// and 12.35 gives "12.4 mi away".
				return string.Format("{0:0.#} mi away", Distance.Value);
			}
		}

		public string DistanceStatusMessage
		{
			get
			{
				var statusMessage = StatusMessage;
				var distanceMessage = DistanceMessage;

				// Distance leads when both parts exist, joined by " - ". A lone part is returned
				// by itself, and null comes back when both are null.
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
				// RefreshRate is taken as milliseconds, so 30000 becomes thirty seconds before
				// formatting. A rate that is not positive gives null.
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
		/// The key adds a quarter of the longitude to the latitude. For example, 40.0 and -80.0
		/// give 40.0 - 20.0 = 20.0.
		/// </summary>
		public double MapSortKey 
		{
            get
            {
                var latLong = Camera.Location;
                return latLong.Latitude + (0.25 * Camera.Location.Longitude);
            }
		}

		public double? Distance
		{
			get { return _distance; }
			private set
			{
				// Both distance texts are notified after SetField even if the value is unchanged.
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
				// The URI comes from the AuthenticationViewModel two parents up, keyed by WebId.
				// It is null without a camera.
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
			// This assignment precedes UpdateDistance, which needs Location and therefore Camera.
			Camera = camera;
			UpdateDistance();
		}

		/// <summary>
		/// Takes the distance from MainViewModel.CurrentMapLocation to this camera. Only this
		/// method recomputes it, so the distance text is stale until it runs again.
		/// </summary>
		public void UpdateDistance()
		{
			MainViewModel mainViewModel = Parent.Parent;
			GeoCoordinate currentLocation = mainViewModel.CurrentMapLocation;
			GeoCoordinate cameraLocation = this.Location;

			Distance = MapHelper.DistanceInMiles(currentLocation, cameraLocation);
		}

		#endregion
	}
}
