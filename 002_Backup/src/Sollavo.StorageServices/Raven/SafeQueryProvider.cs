/*
 * Wraps a LINQ query provider so that composed queries stay SafeQueryable instances and direct
 * executions run under NetGuard.Default.Attempt.
 */
using System.Linq;
using System.Linq.Expressions;
using Sollavo.ServerHost.Client;

namespace Sollavo.StorageServices.Raven
{
    /// <summary>
    /// Provides a <see cref="IQueryProvider"/> that transparently wraps operations with the <see cref="NetGuard"/> implementation.
    /// </summary>
    public class SafeQueryProvider : IQueryProvider
    {
        readonly IQueryProvider _inner;

        public SafeQueryProvider(IQueryProvider queryProvider)
        {
            _inner = queryProvider;
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            // Operators such as Where call CreateQuery, so each composed query keeps the wrapper
            // and its eventual enumeration stays guarded.
            return new SafeQueryable<TElement>(_inner.CreateQuery<TElement>(expression));
        }

        public IQueryable CreateQuery(Expression expression)
        {
            return new SafeQueryable(_inner.CreateQuery(expression));
        }

        public TResult Execute<TResult>(Expression expression)
        {
            // Single-result operators such as Count or First use Execute, so those server calls
            // are guarded here too.
            return NetGuard.Default.Attempt(() => _inner.Execute<TResult>(expression));
        }

        public object Execute(Expression expression)
        {
            return NetGuard.Default.Attempt(() => _inner.Execute(expression));
        }
    }
}
