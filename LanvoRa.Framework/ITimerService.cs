/*
 * Contract for running an action after a delay and stopping every pending timer.
 */
using System;

namespace LanvoRa.Framework
{
    public interface ITimerService
    {
        void StartTimer(TimeSpan timeSpan, Action action);
        void StopAllTimers();
    }
}
