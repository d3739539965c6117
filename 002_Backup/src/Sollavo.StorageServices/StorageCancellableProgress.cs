/*
 * Serves as the base for cancellable storage progress reporters that announce exported or imported
 * item ids on a Prism event aggregator passed in through the constructor. Publish raises
 * ExportingItemsEvent when exporting is true and ImportedItemsEvent otherwise.
 */
using Sollavo.Core;
using Microsoft.Practices.Prism.Events;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.StorageServices.Messages;
using System.Collections.Generic;

namespace Sollavo.StorageServices
{
    public abstract class StorageCancellableProgress : CancellableProgress
    {
        protected readonly IEventAggregator EventAggregator;

        protected StorageCancellableProgress(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        protected virtual void Publish<TId>(IEnumerable<TId> ids, bool exporting) where TId : System.IComparable<TId>, System.IEquatable<TId>
        {
            // Only FormsetId ids are published; for any other TId, such as a string, the call
            // returns without raising an event.
            if (typeof(TId) != typeof(FormsetId))
            {
                return;
            }

            if(exporting)
            {
                EventAggregator.GetEvent<ExportingItemsEvent<TId>>().Publish(new ExportingItemsEventArgs<TId>(ids));
            }
            else
            {
                EventAggregator.GetEvent<ImportedItemsEvent<TId>>().Publish(new ImportedItemsEventArgs<TId>(ids));
            }
        }
    }
}
