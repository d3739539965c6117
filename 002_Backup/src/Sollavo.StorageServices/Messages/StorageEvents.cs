/*
 * Defines Prism events for announcing which items are about to be exported and which were
 * imported. Both payloads carry a sequence of ids of a comparable, equatable type through a shared
 * base class. Publishers and subscribers meet through the event aggregator by these event types,
 * and the payload exposes the ids only for reading.
 */
namespace Sollavo.StorageServices.Messages
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Practices.Prism.Events;

    public class BaseExportEventArgs<TId> where TId : IComparable<TId>, IEquatable<TId>

    {
        public BaseExportEventArgs(IEnumerable<TId> ids)
        {
            // The sequence is stored as passed, with no null check, so a lazy query is evaluated
            // by whoever enumerates Ids.
            Ids = ids;
        }

        /// <summary>
        /// Gets the ids of the data that was exported and imported
        /// </summary>
        public IEnumerable<TId> Ids { get; private set; }
    }

    public class ExportingItemsEvent<TId> : CompositePresentationEvent<ExportingItemsEventArgs<TId>>
            where TId : IComparable<TId>, IEquatable<TId>
    {
    }

    public class ExportingItemsEventArgs<TId> : BaseExportEventArgs<TId>
            where TId : IComparable<TId>, IEquatable<TId>
    {
        public ExportingItemsEventArgs(IEnumerable<TId> ids)
            : base(ids)
        {
        }
    }

    public class ImportedItemsEvent<TId> : CompositePresentationEvent<ImportedItemsEventArgs<TId>>
            where TId : IComparable<TId>, IEquatable<TId>
    {
    }

    public class ImportedItemsEventArgs<TId> : BaseExportEventArgs<TId>
            where TId : IComparable<TId>, IEquatable<TId>
    {
        public ImportedItemsEventArgs(IEnumerable<TId> ids)
            : base(ids)
        {
        }
    }
}
