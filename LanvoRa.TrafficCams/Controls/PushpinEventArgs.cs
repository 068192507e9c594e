/*
 * Event data carrying one IPlace, set by the constructor and read-only to outside code.
 */
using System;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Controls
{
    public class PushpinEventArgs : EventArgs
    {
        public IPlace Place { get; private set; }

        public PushpinEventArgs(IPlace place)
        {
            this.Place = place;
        }
    }
}
