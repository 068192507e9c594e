/*
 * Callback-based server lookups: each method takes its inputs and an Action that receives the
 * result. Every result type implements IErrorInfo and so can carry an Error.
 */
using System;
using System.Collections.Generic;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Services.DataAccess
{
    public interface IDataAccessService
    {
        void GetAuthentication(Action<AuthenticationInfo> reply);

        void GetTrialInfo(string phoneId, Action<TrialInfo> reply);

        void GetCameras(LatLong location, int radiusInMiles, Action<CamerasInfo> reply);

        void GetCamerasById(IEnumerable<string> webIds, Action<CamerasInfo> reply);

        void GetCities(Action<CitiesInfo> reply);

        void GetStates(Action<StatesInfo> reply);
    }
}
