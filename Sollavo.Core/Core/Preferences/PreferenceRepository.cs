/*
 * Holds preference metadata and turns each real value change into a key/value notification on an
 * observable stream.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Sollavo.Core.Metadata;

namespace Sollavo.Core.Preferences
{
    public class PreferenceRepository
    {
        private readonly Subject<KeyValuePair<MetadataKey, IMetadataValue>> _metadataChanged = new Subject<KeyValuePair<MetadataKey, IMetadataValue>>();

        public PreferenceRepository()
        {
            // The callback runs only for values that differ from the old ones; a Subject does not
            // replay, so a late subscriber misses earlier changes.
            Metadata = new DictionaryMetadata(value => _metadataChanged.OnNext(new KeyValuePair<MetadataKey, IMetadataValue>(value.Key, value)));
        }

        public DictionaryMetadata Metadata { get; private set; }

        public IObservable<KeyValuePair<MetadataKey, IMetadataValue>> MetadataChanged
        {
            get { return _metadataChanged; }
        }
    }
}
