/*
 * Wraps a StatesInfo for ServerBackend to pass to PersistStates; the private setter keeps it fixed
 * after construction.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.PersistCommands
{
    public sealed class PersistStatesCommand : CommandStep
    {
        public StatesInfo StatesInfo { get; private set; }

        public PersistStatesCommand(StatesInfo statesInfo)
        {
            StatesInfo = statesInfo;
        }
    }
}
