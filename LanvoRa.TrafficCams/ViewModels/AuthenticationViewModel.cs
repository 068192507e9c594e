/*
 * Fetches an access record from the server in a stepwise routine, keeps it, and schedules the next
 * fetch for the record's expiration date. The kept record's address templates are filled in to
 * build full-size and thumbnail picture addresses for each camera.
 */
using System;
using System.Collections.Generic;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Backend.ServerQueries;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.ViewModels {
	public class AuthenticationViewModel : ViewModelBase {
		bool _isUpdating;
		AuthenticationInfo _authenticationInfo;

		public bool IsUpdating { get { return _isUpdating; } private set { SetField("IsUpdating", ref _isUpdating, value); } }
		/// <summary>
		/// A renewal is scheduled only when the record actually changes and is not null, so
		/// clearing it stops renewals.
		/// </summary>
		public AuthenticationInfo AuthenticationInfo { get { return _authenticationInfo; } private set { if (SetField("AuthenticationInfo", ref _authenticationInfo, value) && value != null) ExecuteAt(value.ExpirationDate, Update()); } }
		public Exception Error { get; private set; }
		public bool IsAuthenticated { get { return AuthenticationInfo != null; } }
		public new MainViewModel Parent { get { return (MainViewModel)base.Parent; } }

		public AuthenticationViewModel(MainViewModel parent)
			: base(parent) { }

		/// <summary>
		/// Code after the yield runs only once the caller resumes after the query step, so Response
		/// is read after the query has run.
		/// </summary>
		public IEnumerable<IStep> Update() {
			IsUpdating = true;
			Parent.BeginServerAccess();
			var authenticationServerQuery = new AuthenticationServerQuery();
			yield return authenticationServerQuery;
			Parent.EndServerAccess();

			var authenticationInfo = authenticationServerQuery.Response;
			// A null response counts as success, which clears the record and makes both address
			// methods return null.
			if(authenticationInfo == null || authenticationInfo.Error == null) {
				Error = null;
				AuthenticationInfo = authenticationInfo;
			} else if(authenticationInfo.Error is LanvoRa.TrafficCams.Services.DataAccess.ApplicationExpiredException) {
				Error = authenticationInfo.Error;
				AuthenticationInfo = null;
				Parent.IsApplicationExpired = true;
			} else {
				// Other errors keep the previous record and schedule a retry at the response's
				// expiration date.
				Error = authenticationInfo.Error;
				ExecuteAt(authenticationInfo.ExpirationDate, Update());
			}
			IsUpdating = false;
		}

		public Uri GetImageUri(string webId) {
			// A template such as "{system}/{webid}?t={pubtoken}" with System "s", webId "A12" and
			// PubToken "p" becomes "s/A12?t=p".
			return AuthenticationInfo == null ? null : new Uri(AuthenticationInfo.ImageUrlTemplate.Replace("{system}", AuthenticationInfo.System).Replace("{webid}", webId).Replace("{pubtoken}", AuthenticationInfo.PubToken));
		}

		public Uri GetThumbnailUri(string webId) {
			return AuthenticationInfo == null ? null : new Uri(AuthenticationInfo.ThumbnailUrlTemplate.Replace("{system}", AuthenticationInfo.System).Replace("{webid}", webId).Replace("{pubtoken}", AuthenticationInfo.PubToken));
		}
	}
}
