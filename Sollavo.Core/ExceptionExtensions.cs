/*
 * Searches depth-first through an exception's inner exceptions, including every inner exception of
 * an AggregateException, for the first one of type T.
 */
using System;

namespace Sollavo
{
    public static class ExceptionExtensions
    {
        public static T GetInnerExceptionAs<T>(this Exception exception) where T : Exception
        {
            var aggregate = exception as AggregateException;
            var inners = aggregate != null ? aggregate.InnerExceptions : new[] { exception.InnerException }.WhereNotNull();

            foreach (var inner in inners)
            {
                // The exception passed in is never tested itself, only its inner exceptions; a
                // null result means no match.
                var found = inner as T ?? inner.GetInnerExceptionAs<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
