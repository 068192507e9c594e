/*
 * Wraps a favorites sequence for ServerBackend to pass to PersistFavorites; the sequence is stored
 * by reference, unlike the ids that CamerasByIdServerQuery copies.
 */
using System.Collections.Generic;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;

namespace LanvoRa.TrafficCams.Backend.Backend.PersistCommands
{
    public sealed class PersistFavoritesCommand : CommandStep
    {
        public IEnumerable<Favorite> Favorites { get; private set; }

        public PersistFavoritesCommand(IEnumerable<Favorite> favorites)
        {
            Favorites = favorites;
        }
    }
}
