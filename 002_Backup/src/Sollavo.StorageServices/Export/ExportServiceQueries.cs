/*
 * Selects export services by name: each factory is invoked, the resulting service's Id string is
 * tested against a name list, and matching services come back sorted by that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Core.Identity;

namespace Sollavo.StorageServices.Export
{
    public static class ExportServiceQueries
    {
        public static IEnumerable<IExportService<TId, TDescriptor>> QueryInclusive<TId, TDescriptor>(
            this IEnumerable<Func<IExportService<TId, TDescriptor>>> serviceFunctions, IList<string> includedServices)
            where TId : IComparable<TId>, IEquatable<TId>
            where TDescriptor : IDescriptor<TId>
        {
            // Inclusion is membership by the list's own Contains, so a null or empty list returns
            // no services.
            return Query(serviceFunctions, includedServices, (s, n) => s.Contains(n));
        }

        public static IEnumerable<IExportService<TId, TDescriptor>> Query<TId, TDescriptor>(
            IEnumerable<Func<IExportService<TId, TDescriptor>>> serviceFunctions, IList<string> serviceNames,
            Func<IList<string>, string, bool> matchFunc)
            where TId : IComparable<TId>, IEquatable<TId>
            where TDescriptor : IDescriptor<TId>
        {
            if (serviceFunctions == null) return Enumerable.Empty<IExportService<TId, TDescriptor>>();
            // A null name list becomes empty, so matchFunc always receives a list.
            serviceNames = serviceNames ?? new List<string>();

            // The query is deferred, so factories run only when the result is enumerated, and
            // again on each enumeration. Every factory is called even if its service is then
            // filtered out, and a null service is matched under the empty string.
            return from fn in serviceFunctions
                   let service = fn()
                   let name = service == null ? string.Empty : service.Id.AsString
                   where matchFunc(serviceNames, name)
                   orderby name
                   select service;
        }
    }
}
