// Stand-in for the RavenDB client 2.5 (not served here): the Raven.Abstractions types the code uses —
// notifications, etags, stream results, the deferred delete command and the concurrency error.
using System;

namespace Raven.Abstractions.Data
{
    // Each write gets a new Etag: two etags are equal only when they mark the same write.
    public class Etag
    {
    }

    public enum DocumentChangeTypes
    {
        Put = 1,
        Delete = 2
    }

    public class DocumentChangeNotification
    {
        public string Id { get; set; }

        public DocumentChangeTypes Type { get; set; }

        public Etag Etag { get; set; }
    }

    // The in-memory store keeps no indexes, so no index change ever happens.
    public enum IndexChangeTypes
    {
    }

    public class IndexChangeNotification
    {
        public string Name { get; set; }

        public IndexChangeTypes Type { get; set; }

        public Etag Etag { get; set; }
    }

    public class BulkInsertOptions
    {
    }

    public class StreamResult<T>
    {
        public T Document { get; set; }
    }
}

namespace Raven.Abstractions.Commands
{
    public interface ICommandData
    {
    }

    public class DeleteCommandData : ICommandData
    {
        public string Key { get; set; }
    }
}

namespace Raven.Abstractions.Exceptions
{
    public class ConcurrencyException : Exception
    {
        public ConcurrencyException(string message)
            : base(message)
        {
        }
    }
}
