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
                _dispatcher.BeginInvoke(action);
        }
    }
}
