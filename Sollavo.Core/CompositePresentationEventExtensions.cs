/*
 * Subscribes to a Prism event and returns an IDisposable that unsubscribes that token. The Rx
 * Disposable.Create action runs only once, so repeated disposal is harmless.
 */
using System;
using System.Reactive.Disposables;
using Microsoft.Practices.Prism.Events;

namespace Sollavo
{
    public static class CompositePresentationEventExtensions
    {
        public static IDisposable SubscribeAsDisposable<T>(this CompositePresentationEvent<T> compositeEvent, Action<T> action, bool keepSubscriberReferenceAlive)
        {
            var token = compositeEvent.Subscribe(action, keepSubscriberReferenceAlive);
            return Disposable.Create(() => compositeEvent.Unsubscribe(token));
        }
    }
}
