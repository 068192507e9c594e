/*
 * Synchronous local storage with a Persist/Read pair each for user settings, cities, states and
 * favorites, plus MigrateData; each Persist method returns a bool.
 */
using System.Collections.Generic;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Services.LocalDataPersistence
{
    public interface ILocalDataPersistenceService
    {
        /// <summary>
        /// clearAllOtherData defaults to false, which is what ServerBackend passes by leaving it
        /// out.
        /// </summary>
        bool PersistUserSettings(UserSettings userSettings, bool clearAllOtherData = false);
        UserSettings ReadUserSettings();

        bool PersistCities(CitiesInfo citiesInfo);
        CitiesInfo ReadCities();

        bool PersistStates(StatesInfo statesInfo);
        StatesInfo ReadStates();

        bool PersistFavorites(IEnumerable<Favorite> favorites);
        IEnumerable<Favorite> ReadFavorites();

        void MigrateData();
    }
}
