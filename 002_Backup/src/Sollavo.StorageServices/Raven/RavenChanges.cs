/*
 * Presents Raven change notifications as the application's own IndexChangeNotification and
 * DocumentChangeNotification types. Each For method maps the matching Raven observable with
 * Select, so every notification is copied into a new application object by the Adapt overload for
 * its type. Connected and ConnectionStatusChanged forward straight to the wrapped Raven object.
 */
using Sollavo.Core.Data;
using System;
using System.Reactive.Linq;

namespace Sollavo.StorageServices.Raven
{
    public class RavenChanges : IDatabaseChanges
    {
        private global::Raven.Client.Changes.IDatabaseChanges _changes;

        public RavenChanges(global::Raven.Client.Changes.IDatabaseChanges changes)
        {
            _changes = changes;
        }
        
        public IObservable<IndexChangeNotification> ForIndex(string indexName)
        {
            // The method group Adapt resolves to the index or the document overload from the
            // element type of the Raven observable.
            return _changes.ForIndex(indexName).Select(Adapt);
        }

        public IObservable<DocumentChangeNotification> ForDocumentsStartingWith(string docIdPrefix)
        {
            return _changes.ForDocumentsStartingWith(docIdPrefix).Select(Adapt);
        }

        public IObservable<DocumentChangeNotification> ForDocument(string docId)
        {
            return _changes.ForDocument(docId).Select(Adapt);
        }

        public IObservable<IndexChangeNotification> ForAllIndexes()
        {
            return _changes.ForAllIndexes().Select(Adapt);
        }

        public IObservable<DocumentChangeNotification> ForAllDocuments()
        {
            return _changes.ForAllDocuments().Select(Adapt);
        }

        public bool Connected
        {
            get { return _changes.Connected; }
        }

        public event EventHandler ConnectionStatusChanged
        {
            // Handlers are attached to the Raven object, so the sender they receive is whatever
            // Raven passes, not this wrapper.
            add { _changes.ConnectionStatusChanged += value; }
            remove { _changes.ConnectionStatusChanged -= value; }
        }

        /// <summary>
        /// Only Etag, Name and Type are copied; any other data on the Raven notification is
        /// dropped.
        /// </summary>
        private IndexChangeNotification Adapt(global::Raven.Abstractions.Data.IndexChangeNotification notification)
        {
            return new IndexChangeNotification
            {
                Etag = notification.Etag,
                Name = notification.Name,
                Type = notification.Type
            };
        }

        /// <summary>
        /// Only Etag, Id and Type are copied into the application notification.
        /// </summary>
        private DocumentChangeNotification Adapt(global::Raven.Abstractions.Data.DocumentChangeNotification notification)
        {
            return new DocumentChangeNotification
            {
                Etag = notification.Etag,
                Id = notification.Id,
                Type = notification.Type
            };
        }
    }
}
