/*
 * Wraps a UserSettings object for ServerBackend to pass to PersistUserSettings; it is stored by
 * reference as given.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.PersistCommands
{
    public sealed class PersistUserSettingsCommand : CommandStep
    {
        public UserSettings UserSettings { get; private set; }

        public PersistUserSettingsCommand(UserSettings userSettings)
        {
            UserSettings = userSettings;
        }
    }
}
