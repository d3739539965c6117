/*
 * Keeps metadata as one mutable entry per key and reports real value changes through an optional
 * callback. The indexer reads missing keys as Variant.Empty and creates an entry on first write.
 * Each entry compares its old and new values and calls the owner's callback only when they differ.
 * PreferenceRepository uses that callback to feed its change stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Core.Values;

namespace Sollavo.Core.Metadata
{
    public class DictionaryMetadata : IMetadata
    {
        /// <summary>
        /// Keys match by MetadataKey.Equals, that is by Name, so two key objects with the same name
        /// share one entry.
        /// </summary>
        private readonly Dictionary<MetadataKey, MetadataValue> _values = new Dictionary<MetadataKey, MetadataValue>();
        /// <summary>
        /// When null, changes are stored without any notification.
        /// </summary>
        private readonly Action<IMetadataValue> _valueChanged;

        public DictionaryMetadata(Action<IMetadataValue> valueChanged = null)
        {
            _valueChanged = valueChanged;
        }

        public Variant this[MetadataKey key]
        {
            get
            {
                MetadataValue item;
                return _values.TryGetValue(key, out item) ? item.Value : Variant.Empty;
            }
            set
            {
                MetadataValue item;
                // The first write to a key creates its entry even when the value is Empty; the
                // entry starts Empty, so writing Empty adds an entry but triggers no callback.
                if (!_values.TryGetValue(key, out item))
                {
                    item = new MetadataValue(this, key);
                    _values.Add(key, item);
                }

                item.Value = value;
            }
        }

        public void Add(MetadataKey key, Variant value)
        {
            this[key] = value;
        }

        public bool HasValue(MetadataKey key)
        {
            // True only for non-empty values; an entry that holds Empty counts as having no value.
            return !this[key].IsEmpty;
        }

        public IMetadataValue GetMetadataValue(MetadataKey key)
        {
            MetadataValue item;
            return _values.TryGetValue(key, out item) ? item : null;
        }

        public IEnumerator<IMetadataValue> GetEnumerator()
        {
            return _values.Values.Cast<IMetadataValue>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class MetadataValue : IMetadataValue
        {
            private readonly DictionaryMetadata _owner;
            private Variant _value = Variant.Empty;

            public MetadataValue(DictionaryMetadata owner, MetadataKey key)
            {
                _owner = owner;
                Key = key;
            }

            public MetadataKey Key { get; private set; }

            public Variant Value
            {
                get { return _value; }
                set
                {
                    // The static Equals ends in Variant.Equals, which means CompareTo returns 0,
                    // so assigning an equal value, even as a different instance, changes nothing
                    // and raises no callback.
                    if (Equals(_value, value))
                    {
                        return;
                    }

                    _value = value;
                    if (_owner._valueChanged != null)
                    {
                        _owner._valueChanged(this);
                    }
                }
            }
        }
    }
}
