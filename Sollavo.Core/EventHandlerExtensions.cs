/*
 * Raises an EventHandler<T> only when it has subscribers, using the delegate passed in at call
 * time.
 */
using System;

namespace Sollavo
{
    public static class EventHandlerExtensions
    {
        public static void RaiseEvent<T>(this EventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
