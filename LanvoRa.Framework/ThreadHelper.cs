using System;
using System.Windows.Threading;

namespace LanvoRa.Framework
{
    public static class ThreadHelper
    {
        private static Dispatcher _dispatcher;

        public static void InitializeWithDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public static void ExecuteOnUIThread(this Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
#if SILVERLIGHT
                _dispatcher.BeginInvoke(action);
#else
                // Mono's Dispatcher implements BeginInvoke only in the form that takes the priority first.
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
#endif
        }
    }
}
