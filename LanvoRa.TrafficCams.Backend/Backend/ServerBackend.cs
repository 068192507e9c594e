/*
 * Routes each query and command step to one of two services. The local persistence service handles
 * cached cities, states, favorites, user settings and migration, and the data access service
 * handles authentication, trial, camera, city and state lookups. Both services are resolved once
 * in the constructor and shared by every Handle overload. Each overload pairs one step type with a
 * reply typed to that step's result. Local handlers call reply synchronously after the service
 * returns, while server handlers hand reply on to the data access service.
 */
using System;
using System.Collections.Generic;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Backend.ServerQueries;
using LanvoRa.TrafficCams.Backend.Backend.LocalQueries;
using LanvoRa.TrafficCams.Backend.Backend.PersistCommands;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Backend.Services.DataAccess;
using LanvoRa.TrafficCams.Backend.Services.LocalDataPersistence;

namespace LanvoRa.TrafficCams.Backend.Backend
{
    public class ServerBackend : BackendBase
    {
        private IDataAccessService dataAccessService;
        private ILocalDataPersistenceService localDataPersistenceService;

        /// <summary>
        /// Resolves both services through IoC at construction, so their registrations must exist
        /// before a ServerBackend is created.
        /// </summary>
        public ServerBackend()
        {
            dataAccessService = IoC.GetInstance<IDataAccessService>();
            localDataPersistenceService = IoC.GetInstance<ILocalDataPersistenceService>();
        }

        public void Handle(CitiesLocalQuery citiesLocalQuery, Action<CitiesInfo> reply)
        {
            // The value returned by ReadCities goes straight to reply, with no null or expiry
            // check here.
            reply(localDataPersistenceService.ReadCities());
        }

        public void Handle(StatesLocalQuery statesLocalQuery, Action<StatesInfo> reply)
        {
            reply(localDataPersistenceService.ReadStates());
        }

        public void Handle(FavoritesLocalQuery favoritesLocalQuery, Action<IEnumerable<Favorite>> reply)
        {
            reply(localDataPersistenceService.ReadFavorites());
        }

        public void Handle(MigrateDataCommand migrateDataCommand, Action reply)
        {
            // reply runs only after MigrateData returns; if MigrateData throws, the exception
            // propagates and reply is never called.
            localDataPersistenceService.MigrateData();

            reply();
        }

        public void Handle(PersistUserSettingsCommand persistUserSettingsCommand, Action reply)
        {
            // The bool returned by PersistUserSettings is discarded and clearAllOtherData keeps
            // its default, so reply carries no outcome.
            localDataPersistenceService.PersistUserSettings(persistUserSettingsCommand.UserSettings);

            reply();
        }

        public void Handle(PersistCitiesCommand persistCitiesCommand, Action reply)
        {
            localDataPersistenceService.PersistCities(persistCitiesCommand.CitiesInfo);

            reply();
        }

        public void Handle(PersistStatesCommand persistStatesCommand, Action reply)
        {
            localDataPersistenceService.PersistStates(persistStatesCommand.StatesInfo);

            reply();
        }

        public void Handle(PersistFavoritesCommand persistFavoritesCommand, Action reply)
        {
            localDataPersistenceService.PersistFavorites(persistFavoritesCommand.Favorites);

            reply();
        }

        public void Handle(AuthenticationServerQuery authenticationServerQuery, Action<AuthenticationInfo> reply)
        {
            // reply is passed through, so when and on which thread it runs is decided by the data
            // access service, not here.
            dataAccessService.GetAuthentication(reply);
        }

        public void Handle(TrialServerQuery trialServerQuery, Action<TrialInfo> reply)
        {
            dataAccessService.GetTrialInfo(trialServerQuery.PhoneId, reply);
        }

        public void Handle(CamerasServerQuery camerasServerQuery, Action<CamerasInfo> reply)
        {
            dataAccessService.GetCameras(camerasServerQuery.Location, camerasServerQuery.RadiusInMiles, reply);
        }

        public void Handle(CamerasByIdServerQuery camerasByIdServerQuery, Action<CamerasInfo> reply)
        {
            dataAccessService.GetCamerasById(camerasByIdServerQuery.WebIds, reply);
        }

        public void Handle(CitiesServerQuery citiesServerQuery, Action<CitiesInfo> reply)
        {
            dataAccessService.GetCities(reply);
        }

        public void Handle(StatesServerQuery statesServerQuery, Action<StatesInfo> reply)
        {
            dataAccessService.GetStates(reply);
        }
    }
}
