using System;

namespace LanvoRa.Framework
{
    /// <summary>
    /// For commands that do not need to return a result
    /// </summary>
    public class CommandStep : IStep
    {
  	     public void Execute()
        {
            var backend = IoC.GetInstance<IBackend>();
  	    backend.Send(this, Reply);
        }

        private void Reply()
        {
            ThreadHelper.ExecuteOnUIThread(() => Completed(this, EventArgs.Empty));
        }

        public event EventHandler Completed = delegate { };
    }
}
