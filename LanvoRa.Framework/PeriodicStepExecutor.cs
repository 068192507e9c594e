/*
 * Runs a freshly produced sequence of steps at a fixed interval on the dispatcher thread. The
 * callback runs once on Start and again on every DispatcherTimer tick. Each non-null result goes
 * through its own StepEnumerator, and a null callback or null result is skipped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace LanvoRa.Framework
{
    public class PeriodicStepExecutor
    {
        private DispatcherTimer timer;
        private Func<IEnumerable<IStep>> callback;

        public PeriodicStepExecutor(int intervalInMilliseconds, Func<IEnumerable<IStep>> callback)
        {
            this.callback = callback;
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(intervalInMilliseconds);
            timer.Tick += Timer_Tick;
        }

        public void Start()
        {
            // Runs once at once, so the first batch does not wait a full interval.
            ExecuteCallback();
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            ExecuteCallback();
        }

        private void ExecuteCallback()
        {
            if (callback != null)
            {
                var steps = callback();
                if (steps != null)
                {
                    // A new chain starts on every tick, whether or not earlier chains have
                    // completed.
                    var stepEnumerator = new StepEnumerator(steps);
                    stepEnumerator.Enumerate();
                }
            }
        }
    }
}
