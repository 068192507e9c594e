/*
 * Runs a sequence of steps one after another, starting each only when the previous step raises
 * Completed. The sequence is read lazily, so later steps can depend on the results of earlier
 * ones.
 */
using System;
using System.Collections.Generic;

namespace LanvoRa.Framework
{
    public class StepEnumerator
    {
        private readonly IEnumerator<IStep> enumerator;

        public StepEnumerator(IEnumerable<IStep> children)
        {
            enumerator = children.GetEnumerator();
        }

        /// <summary>
        /// Note that Enumerate is not thread safe!
        /// </summary>
        public void Enumerate()
        {
            // A null sender starts the chain without unsubscribing anything.
            ChildCompleted(null, EventArgs.Empty);
        }

        private void ChildCompleted(object sender, EventArgs args)
        {
            var child = sender as IStep;
            // Unsubscribing stops a step that completes a second time from moving the chain on
            // twice.
            if (child != null) child.Completed -= ChildCompleted;

            // An empty or used-up sequence stops here, and nothing signals the end of the whole
            // chain.
            if (!enumerator.MoveNext()) return;

            var step = enumerator.Current;
            step.Completed += ChildCompleted;
            step.Execute();
        }
    }
}
