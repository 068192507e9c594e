/*
 * Stores user settings, favorites, cities and states as JSON files in the app's isolated storage,
 * and upgrades older XML .dat files. Every read and write runs under one shared lock. Reads return
 * default when a file is missing or cannot be parsed, and writes report any failure as false.
 * Legacy data moves in two steps: ReadUserSettings converts the settings file and sets
 * ShouldMigrateLocalData, and MigrateData converts the favorites and then deletes every remaining
 * .dat file. A legacy file whose data could not be written as JSON is kept.
 */
namespace LanvoRa.TrafficCams.Services.LocalDataPersistence
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using LanvoRa.TrafficCams.Backend.Models;
    using LanvoRa.TrafficCams.Backend.Services.LocalDataPersistence;
    using LanvoRa.TrafficCams.Helpers;

    public class ProductionLocalDataPersistenceService : ILocalDataPersistenceService
    {
        private const string UserSettingsFilename = "UserSettings.json";
        private const string FavoritesFilename = "Favorites.json";
        private const string CitiesFilename = "Cities.json";
        private const string StatesFilename = "States.json";

        private IsolatedStorageFile _storage;
        /// <summary>
        /// This single lock guards every storage access; C# locks are reentrant, so MigrateData can
        /// call PersistFavorites while it already holds the lock.
        /// </summary>
        private object _syncLock = new object();

        public ProductionLocalDataPersistenceService()
        {
            this._storage = IsolatedStorageFile.GetUserStoreForApplication();
        }

        private enum SerializationFormat
        {
            Xml,
            Json,
        }

        public bool PersistUserSettings(UserSettings userSettings, bool clearAllOtherData = false)
        {
            // Clear mode deletes every file except the settings and favorites files, including
            // Cities.json, States.json and any leftover .dat files, before the settings are
            // written.
            if (clearAllOtherData)
            {
                Logger.Log("*** PersistUserSettings - Clearing all other data!");
                lock (this._syncLock)
                {
                    foreach (string filename in this._storage.GetFileNames())
                    {
                        if (filename != UserSettingsFilename && filename != FavoritesFilename)
                        {
                            this._storage.DeleteFile(filename);
                        }
                    }
                }
            }
            else
            {
                Logger.Log("*** PersistUserSettings");
            }

            return this.Persist<UserSettings>(userSettings, UserSettingsFilename);
        }

        public UserSettings ReadUserSettings()
        {
            Logger.Log("*** ReadUserSettings");

            var userSettings = this.Read<UserSettings>(UserSettingsFilename, SerializationFormat.Json);

            // This runs only when no JSON settings could be read and the legacy XML file exists.
            if (userSettings == null && this._storage.FileExists("UserSettings.dat"))
            {
                userSettings = this.Read<UserSettings>("UserSettings.dat", SerializationFormat.Xml);
                if (userSettings != null)
                {
                    if (!this.PersistUserSettings(userSettings))
                    {
                        // Not written: the legacy file stays, to be read again at the next start.
                        return userSettings;
                    }

                    // The flag is set after persisting, so it is not saved in the new JSON file
                    // unless the settings are persisted again.
                    userSettings.ShouldMigrateLocalData = true;
                }

                // The legacy file is deleted even when it failed to parse, so a corrupt .dat is
                // tried only once and the caller then gets null settings.
                this._storage.DeleteFile("UserSettings.dat");
            }

            return userSettings;
        }

        public bool PersistFavorites(IEnumerable<Favorite> favorites)
        {
            Logger.Log("*** PersistFavorites");
            return this.Persist<IEnumerable<Favorite>>(favorites, FavoritesFilename);
        }

        public IEnumerable<Favorite> ReadFavorites()
        {
            Logger.Log("*** ReadFavorites");
            // Reads JSON only; legacy favorites reach this file only through MigrateData.
            return this.Read<IEnumerable<Favorite>>(FavoritesFilename);
        }

        public bool PersistCities(CitiesInfo citiesInfo)
        {
            Logger.Log("*** PersistCities");
            return this.Persist<CitiesInfo>(citiesInfo, CitiesFilename);
        }

        public CitiesInfo ReadCities()
        {
            Logger.Log("*** ReadCities");
            return this.Read<CitiesInfo>(CitiesFilename);
        }

        public bool PersistStates(StatesInfo statesInfo)
        {
            Logger.Log("*** PersistStates");
            return this.Persist<StatesInfo>(statesInfo, StatesFilename);
        }

        public StatesInfo ReadStates()
        {
            Logger.Log("*** ReadStates");
            return this.Read<StatesInfo>(StatesFilename);
        }

        public void MigrateData()
        {
            lock (this._syncLock)
            {
                // Need to migrate from .dat to .json
                if (this._storage.FileExists("Favorites.dat"))
                {
                    // A failed XML read yields null and nothing is written, but the .dat file is
                    // still deleted by the loop below.
                    var favorites = this.Read<IEnumerable<Favorite>>("Favorites.dat", SerializationFormat.Xml);

                    if (favorites != null)
                    {
                        if (!this.PersistFavorites(favorites))
                        {
                            // Not written: the legacy files stay rather than lose the favorites.
                            return;
                        }
                    }
                }

                foreach (var filename in this._storage.GetFileNames())
                {
                    // The comparison is case-sensitive, so a file ending in ".DAT" is kept.
                    if (Path.GetExtension(filename) == ".dat")
                    {
                        this._storage.DeleteFile(filename);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes with the declared type T rather than the runtime type and overwrites any
        /// existing file. Any exception is logged and turned into false.
        /// </summary>
        private bool Persist<T>(T data, string filename)
        {
            try
            {
                lock (this._syncLock)
                {
                    using (var stream = this._storage.CreateFile(filename))
                    {
                        var serializer = new DataContractJsonSerializer(typeof(T));
                        serializer.WriteObject(stream, data);
                        stream.Close();
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                Logger.Log("ProductionLocalDataPersistenceService.Persist caught exception while writing {0}: {1}", filename, exception.Message);
                return false;
            }
        }

        /// <summary>
        /// JSON is the default, and XML is used only for legacy .dat files. The result is
        /// default(T) both when the file is missing and on any exception, so callers cannot tell a
        /// missing file from a corrupt one.
        /// </summary>
        private T Read<T>(string filename, SerializationFormat serializationFormat = SerializationFormat.Json)
        {
            T data = default(T);

            try
            {
                lock (this._syncLock)
                {
                    if (this._storage.FileExists(filename))
                    {
                        using (var stream = this._storage.OpenFile(filename, FileMode.Open))
                        {
                            if (serializationFormat == SerializationFormat.Xml)
                            {
                                var serializer = new DataContractSerializer(typeof(T));
                                // The cast throws if the stored root type is not T, and the catch
                                // below then returns default.
                                data = (T)serializer.ReadObject(stream);
                            }
                            else
                            {
                                var serializer = new DataContractJsonSerializer(typeof(T));
                                data = (T)serializer.ReadObject(stream);
                            }

                            stream.Close();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log("ProductionLocalDataPersistenceService.Read caught exception while reading {0}: {1}", filename, exception.Message);
            }

            return data;
        }
    }
}
