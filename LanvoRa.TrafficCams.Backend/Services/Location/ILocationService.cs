/*
 * Location source whose property changes are reported through INotifyPropertyChanged; IsWatching
 * is its only writable member.
 */
using LanvoRa.TrafficCams.Backend.Models;
using System.ComponentModel;

namespace LanvoRa.TrafficCams.Backend.Services.Location
{
    public interface ILocationService : INotifyPropertyChanged
    {
        bool IsAvailable { get; }
        LocationStatus Status { get; }
        LatLong Location { get; }
	    bool IsWatching { get; set; }
    }
}
