// Stand-in for the RavenDB server (not served here): one in-memory database per URL, shared by every store of
// the process, keeping documents as JSON with per-document etags and pushing a notification for each change.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Raven.Abstractions.Data;
using Raven.Abstractions.Exceptions;

namespace Raven.Client.Document
{
    class StoredDocument
    {
        public string Id { get; set; }

        public string Collection { get; set; }

        public string Json { get; set; }

        public Etag Etag { get; set; }
    }

    // Json null deletes. With CheckEtag the document must still carry ExpectedEtag (null: it must not exist).
    class DocumentWrite : StoredDocument
    {
        public bool CheckEtag { get; set; }

        public Etag ExpectedEtag { get; set; }
    }

    class InMemoryDatabase
    {
        static readonly ConcurrentDictionary<string, InMemoryDatabase> Databases = new ConcurrentDictionary<string, InMemoryDatabase>(StringComparer.OrdinalIgnoreCase);

        readonly Dictionary<string, StoredDocument> _documents = new Dictionary<string, StoredDocument>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, int> _lastIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        readonly Subject<DocumentChangeNotification> _changes = new Subject<DocumentChangeNotification>();
        readonly Queue<DocumentChangeNotification> _pending = new Queue<DocumentChangeNotification>();
        bool _publishing;

        public static InMemoryDatabase For(string url)
        {
            return Databases.GetOrAdd(url.TrimEnd('/'), u => new InMemoryDatabase());
        }

        public IObservable<DocumentChangeNotification> Changes
        {
            get { return _changes; }
        }

        public StoredDocument Get(string id)
        {
            lock (_documents)
            {
                StoredDocument document;
                _documents.TryGetValue(id, out document);
                return document;
            }
        }

        public List<StoredDocument> Where(Func<StoredDocument, bool> predicate)
        {
            lock (_documents)
            {
                return _documents.Values.Where(predicate).OrderBy(d => d.Id, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        public string NextId(string collection)
        {
            lock (_documents)
            {
                int last;
                _lastIds.TryGetValue(collection, out last);
                do
                {
                    last++;
                }
                while (_documents.ContainsKey(collection + "/" + last));

                _lastIds[collection] = last;
                return collection + "/" + last;
            }
        }

        // Applies the whole batch or, on a concurrency conflict, none of it; returns the etag of the last change.
        public Etag Commit(IEnumerable<DocumentWrite> writes)
        {
            var notifications = new List<DocumentChangeNotification>();
            lock (_documents)
            {
                var conflict = writes.FirstOrDefault(w => w.CheckEtag && EtagOf(w.Id) != w.ExpectedEtag);
                if (conflict != null)
                {
                    throw new ConcurrencyException(string.Format("Document '{0}' was changed by another session.", conflict.Id));
                }

                foreach (var write in writes)
                {
                    if (write.Json == null && !_documents.Remove(write.Id))
                    {
                        continue;
                    }

                    write.Etag = new Etag();
                    if (write.Json != null)
                    {
                        _documents[write.Id] = new StoredDocument { Id = write.Id, Collection = write.Collection, Json = write.Json, Etag = write.Etag };
                    }

                    notifications.Add(new DocumentChangeNotification { Id = write.Id, Type = write.Json == null ? DocumentChangeTypes.Delete : DocumentChangeTypes.Put, Etag = write.Etag });
                }
            }

            // Subscribers of Changes run on the committing thread, before Commit returns, unless
            // another delivery is already in progress. The RavenDB changes API instead pushes
            // notifications from the server asynchronously.
            Publish(notifications);
            return notifications.Select(n => n.Etag).LastOrDefault();
        }

        Etag EtagOf(string id)
        {
            StoredDocument document;
            return _documents.TryGetValue(id, out document) ? document.Etag : null;
        }

        // One thread at a time delivers, in commit order; a commit made while another thread (or a subscriber of this
        // thread) is delivering leaves its notifications to that delivery.
        void Publish(IEnumerable<DocumentChangeNotification> notifications)
        {
            lock (_pending)
            {
                foreach (var notification in notifications)
                {
                    _pending.Enqueue(notification);
                }

                if (_publishing)
                {
                    return;
                }

                _publishing = true;
            }

            try
            {
                DocumentChangeNotification next;
                while ((next = NextPending()) != null)
                {
                    _changes.OnNext(next);
                }
            }
            catch
            {
                lock (_pending)
                {
                    _publishing = false;
                }

                throw;
            }
        }

        DocumentChangeNotification NextPending()
        {
            lock (_pending)
            {
                _publishing = _pending.Count > 0;
                return _publishing ? _pending.Dequeue() : null;
            }
        }
    }
}
