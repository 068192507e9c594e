/*
 * A step that asks the registered backend for a value, stores it in Response, then raises
 * Completed on the UI thread.
 */
using System;

namespace LanvoRa.Framework
{
    public class QueryStep<TResponse> : IStep
    {
        public TResponse Response { get; private set;}

        public void Execute()
        {
            var backend = IoC.GetInstance<IBackend>();
  	        backend.Send(this, Reply);
        }

        private void Reply(TResponse response)
        {
            // Set before Completed is raised, so handlers can read it.
            Response = response;
            ThreadHelper.ExecuteOnUIThread(() => Completed(this, EventArgs.Empty));
        }

        public event EventHandler Completed = delegate { };
    }
}
