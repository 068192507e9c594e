/*
 * Parameterless command that ServerBackend handles by calling MigrateData on local persistence.
 */
using LanvoRa.Framework;

namespace LanvoRa.TrafficCams.Backend.Backend.PersistCommands
{
    public sealed class MigrateDataCommand : CommandStep
    {

    }
}
