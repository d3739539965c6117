/*
 * One document change from the database: its Raven Etag, document id and change type.
 */
using Raven.Abstractions.Data;

namespace Sollavo.Core.Data
{
    public class DocumentChangeNotification
    {
        public Etag Etag { get; set; }

        public string Id { get; set; }

        public DocumentChangeTypes Type { get; set; }
    }
}
