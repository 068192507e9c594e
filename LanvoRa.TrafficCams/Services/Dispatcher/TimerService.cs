/*
 * Every pending DispatcherTimer is kept in a list so StopAllTimers can cancel each action not yet
 * run; a timer that fires leaves the list before its action runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using LanvoRa.Framework;

namespace LanvoRa.TrafficCams.Services.Dispatcher
{
    /// <summary>
    /// Runs each action once, on the UI thread, when its time span has passed.
    /// </summary>
    public class TimerService : ITimerService
    {
        private readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();

        public void StartTimer(TimeSpan timeSpan, Action action)
        {
            var timer = new DispatcherTimer { Interval = timeSpan };
            timer.Tick += (sender, e) =>
            {
                // Stopping first makes the timer one-shot; without it the DispatcherTimer would
                // tick again every interval.
                timer.Stop();
                _timers.Remove(timer);
                action();
            };
            _timers.Add(timer);
            timer.Start();
        }

        public void StopAllTimers()
        {
            foreach (var timer in _timers)
            {
                timer.Stop();
            }
            _timers.Clear();
        }
    }
}
