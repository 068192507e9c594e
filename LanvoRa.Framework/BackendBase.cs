/*
 * Sends command and query steps to the public methods named Handle on the derived class. Each Send
 * queues work on the thread pool. There, the step and its reply callback go to the first Handle
 * whose first parameter accepts the step's runtime type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;

namespace LanvoRa.Framework
{
    public abstract class BackendBase : IBackend
    {
        private readonly IEnumerable<MethodInfo> _methods;

        protected BackendBase()
        {
            // This is a deferred query over public methods, so it is run again on each dispatch.
            _methods = GetType().GetMethods().Where(x => x.Name == "Handle");
        }

        public void Send<TResponse>(QueryStep<TResponse> query, Action<TResponse> reply)
        {
            Invoke(query, reply);
        }

        public void Send(CommandStep command, Action reply)
        {
            Invoke(command, reply);
        }

        private void Invoke(params object[] args)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var requestType = args[0].GetType();
                var methodInfo = _methods.Where(x => x.GetParameters().First().ParameterType.IsAssignableFrom(requestType)).First();
                methodInfo.Invoke(this, args);
            });
        }
    }
}
