/*
 * Selects, orders and reads from backup services. Query invokes each service factory, keeps the
 * services whose Id string passes a predicate against a name list, and sorts them by their
 * position in that list. QueryInclusive and QueryExclusive supply contains and not-contains
 * predicates. QueryLatestAvailableForRestore yields one id per restorable descriptor, and
 * QueryForItemCount sums a caller-supplied count over services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Core.Identity;
using Sollavo.Runtime.Backup;

namespace Sollavo.StorageServices.Backup
{
    public class BackupServiceQueries
    {
        /// <summary>
        /// Orders strings by their index in the supplied list; a name absent from the list gets
        /// IndexOf -1 and so sorts before every listed name.
        /// </summary>
        private class ServiceNameOrderer : IComparer<string>
        {
            private readonly IList<string> _serviceNames;

            public ServiceNameOrderer(IList<string> serviceNames) { _serviceNames = serviceNames; }

            public int Compare(string x, string y)
            {
                var indexA = _serviceNames.IndexOf(x);
                var indexB = _serviceNames.IndexOf(y);
                // Both indices lie between -1 and the list count, so the subtraction cannot
                // overflow. Example with list [a, b, c]: Compare(c, a) = 2 - 0 = 2, so a sorts
                // first. In QueryExclusive every kept name is absent, all compare equal, and the
                // stable OrderBy keeps factory order.
                return indexA - indexB;
            }
        }

        public static IEnumerable<TId> QueryLatestAvailableForRestore<TDescriptor, TId>(IBackupService<TDescriptor, TId> service)
            where TDescriptor : IDescriptor<TId>
            where TId : IComparable<TId>, IEquatable<TId>
        {
            // With a single stored version, descriptor ids are deduplicated directly and left
            // lazy. Otherwise the first descriptor of each non-empty ordered group supplies the
            // id, and the result is materialized by ToList.
            return service.Configuration.MaxVersionCount == 1
                ? service.AvailableForRestore.Select(d => d.Id).Distinct()
                : service.AvailableForRestoreOrderedGrouped.Where(ordered => ordered.Any()).Select(d => d.First().Id).ToList();
        }

        public static int QueryForItemCount<TDescriptor, TId>(IEnumerable<IBackupService<TDescriptor, TId>> services, Func<IBackupService<TDescriptor, TId>, int> countFunc)
            where TDescriptor : IDescriptor<TId> where TId : IComparable<TId>, IEquatable<TId>
        {
            return services.Sum(countFunc);
        }

        public static IEnumerable<IBackupService<TDescriptor, TId>> QueryExclusive<TDescriptor, TId>(IEnumerable<Func<IBackupService<TDescriptor, TId>>> serviceFunctions, IList<string> excludedServices)
            where TDescriptor : IDescriptor<TId> where TId : IComparable<TId>, IEquatable<TId>
        {
            return Query(serviceFunctions, excludedServices, (s, n) => !s.Contains(n));
        }

        public static IEnumerable<IBackupService<TDescriptor, TId>> QueryInclusive<TDescriptor, TId>(IEnumerable<Func<IBackupService<TDescriptor, TId>>> serviceFunctions, IList<string> includedServices)
            where TDescriptor : IDescriptor<TId> where TId : IComparable<TId>, IEquatable<TId>
        {
            return Query(serviceFunctions, includedServices, (s, n) => s.Contains(n));
        }

        /// <summary>
        ///     Passes a name to <paramref name="matchFunc" /> for each element in <paramref name="serviceFunctions" />
        ///     and then orders all services that pass <paramref name="matchFunc" /> by the order of <paramref name="serviceNames" />
        /// </summary>
        public static IEnumerable<IBackupService<TDescriptor, TId>> Query<TDescriptor, TId>(IEnumerable<Func<IBackupService<TDescriptor, TId>>> serviceFunctions, IList<string> serviceNames, Func<IList<string>, string, bool> matchFunc)
            where TDescriptor : IDescriptor<TId> where TId : IComparable<TId>, IEquatable<TId>
        {
            // A null factory list yields no services. A null name list is treated as empty, so
            // inclusive queries keep nothing and exclusive queries keep every service.
            if (serviceFunctions == null) return Enumerable.Empty<IBackupService<TDescriptor, TId>>();

            serviceNames = serviceNames ?? new List<string>();
            // The sequence is deferred, so the factories run again on every enumeration of the
            // result; enumerating twice creates each service twice.
            return serviceFunctions
                .Select(fn => fn())
                .Where(service => matchFunc(serviceNames, service.Id.AsString))
                .OrderBy(s => s.Id.AsString, new ServiceNameOrderer(serviceNames));
        }
    }
}
