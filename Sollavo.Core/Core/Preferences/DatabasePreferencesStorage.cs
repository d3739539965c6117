/*
 * Writes a set of metadata values as one document, passed with a fixed name, through a database
 * session.
 */
using System.Collections.Generic;
using Sollavo.Core.Data;
using Sollavo.Core.Metadata;

namespace Sollavo.Core.Preferences
{
    public class DatabasePreferencesStorage
    {
        private readonly IDatabase _database;
        private readonly string _name;

        public DatabasePreferencesStorage(IDatabase database, string name)
        {
            _database = database;
            _name = name;
        }

        public virtual void Save(IEnumerable<IMetadataValue> metadata)
        {
            // The fresh DictionaryMetadata has no callback, so copying into it raises no change
            // events; if a key repeats, its last value wins.
            var document = new DictionaryMetadata();
            foreach (var value in metadata)
            {
                document[value.Key] = value.Value;
            }

            using (var session = _database.OpenSession())
            {
                session.Store(document, _name);
                // The session commits here and is disposed when the using block ends.
                session.SaveChanges();
            }
        }
    }
}
