using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Sollavo.ServerHost.Client;

namespace Sollavo.StorageServices.Raven
{
    /// <summary>
    /// Provides a <see cref="IQueryable{T}"/> that transparently wraps operations with the <see cref="NetGuard"/> implementation.
    /// Derived types exist only to provide a method of identification.
    /// </summary>
    public class SafeQueryable<T> : SafeQueryable, IOrderedQueryable<T>
    {
        /// <summary>
        /// Kept typed because the base stores only the non-generic IQueryable.
        /// </summary>
        readonly IQueryable<T> _inner;

        public SafeQueryable(IQueryable<T> queryable) : base(queryable)
        {
            _inner = queryable;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return NetGuard.Default.Attempt(() => _inner.GetEnumerator());
        }

        /// <summary>
        /// Routes the non-generic path to the typed guarded enumerator, replacing the base
        /// implementation for this type.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
