using System;
using System.Windows.Threading;

namespace WIO.Helpers
{
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Raises the event to each subscriber, and does nothing when there is none. A subscriber
        /// that is a WPF object of another thread is called through its Dispatcher, queued so that
        /// the raising thread never waits for it; any other subscriber is called directly.
        /// </summary>
        public static void SafeInvoke<T>(this EventHandler<T> handler, object sender, T args)
        {
            if (handler == null)
                return;

            foreach (EventHandler<T> subscriber in handler.GetInvocationList())
            {
                DispatcherObject owner = subscriber.Target as DispatcherObject;
                if (owner != null && !owner.CheckAccess())
                    owner.Dispatcher.BeginInvoke(subscriber, sender, args);
                else
                    subscriber(sender, args);
            }
        }
    }
}
