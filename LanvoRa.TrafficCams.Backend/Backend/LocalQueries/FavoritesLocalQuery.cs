/*
 * Parameterless query that ServerBackend answers with the favorites read from local persistence.
 */
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Models;
using System.Collections.Generic;

namespace LanvoRa.TrafficCams.Backend.Backend.LocalQueries
{
    public class FavoritesLocalQuery : QueryStep<IEnumerable<Favorite>>
    {

    }
}
