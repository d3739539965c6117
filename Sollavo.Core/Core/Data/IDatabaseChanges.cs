/*
 * Change feeds as observables for one index, all indexes, one document, documents by id prefix or
 * all documents. It also exposes the connection state and an event raised when that state changes.
 */
using System;

namespace Sollavo.Core.Data
{
    public interface IDatabaseChanges
    {
        IObservable<IndexChangeNotification> ForIndex(string indexName);

        IObservable<DocumentChangeNotification> ForDocumentsStartingWith(string docIdPrefix);

        IObservable<DocumentChangeNotification> ForDocument(string docId);

        IObservable<IndexChangeNotification> ForAllIndexes();

        IObservable<DocumentChangeNotification> ForAllDocuments();

        bool Connected { get; }

        event EventHandler ConnectionStatusChanged;
    }
}
