/*
 * One index change from the database: its Raven Etag, index name and change type.
 */
using Raven.Abstractions.Data;

namespace Sollavo.Core.Data
{
    public class IndexChangeNotification
    {
        public Etag Etag { get; set; }

        public string Name { get; set; }

        public IndexChangeTypes Type { get; set; }
    }
}
