using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Sollavo.ServerHost.Client;

namespace Sollavo.StorageServices.Raven
{
    /// <summary>
    /// Provides a <see cref="IQueryable"/> implementation that transparently wraps operations with the <see cref="NetGuard"/> implementation.
    /// Derived types exist only to provide a method of identification.
    /// </summary>
    public class SafeQueryable : IOrderedQueryable
    {
        readonly IQueryable _inner;

        readonly IQueryProvider _safeQueryProvider;

        public SafeQueryable(IQueryable queryable)
        {
            _inner = queryable;
            _safeQueryProvider = new SafeQueryProvider(_inner.Provider);
        }

        public virtual Type ElementType
        {
            get { return _inner.ElementType; }
        }

        public virtual Expression Expression
        {
            get { return _inner.Expression; }
        }

        /// <summary>
        /// Exposes the safe provider but the inner expression, so operators compose through the
        /// wrapper while the inner provider still translates the same tree.
        /// </summary>
        public virtual IQueryProvider Provider
        {
            get { return _safeQueryProvider; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Only obtaining the enumerator runs under the guard; later MoveNext calls on it do
            // not.
            return NetGuard.Default.Attempt(() => _inner.GetEnumerator());
        }
    }
}
