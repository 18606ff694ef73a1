// Stand-in for MainThread of the Xamarin.Essentials package: the host sets MainContext to its main
// thread's SynchronizationContext (the agreed hook); without one, work runs where it is called.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static SynchronizationContext MainContext { get; set; }

        public static bool IsMainThread => MainContext == null || SynchronizationContext.Current == MainContext;

        public static void BeginInvokeOnMainThread(Action action)
        {
            var context = MainContext;
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }
    }
}
