/*
 * Binds one key of a PreferenceRepository to a default value and lets callers read, write or reset
 * that value.
 */
using System;
using Sollavo.Core.Metadata;
using Sollavo.Core.Values;

namespace Sollavo.Core.Preferences
{
    public class PreferenceItem
    {
        private readonly PreferenceRepository _preferences;
        private readonly MetadataKey _key;
        private readonly Variant _defaultValue;

        public PreferenceItem(PreferenceRepository preferences, MetadataKey key, Variant defaultValue)
        {
            _preferences = preferences;
            _key = key;
            _defaultValue = defaultValue;
        }

        public event EventHandler ValueReset;

        public Variant Value
        {
            // Reads and writes go straight to the repository, so a write that changes the value
            // also reaches MetadataChanged.
            get { return _preferences.Metadata[_key]; }
            set { _preferences.Metadata[_key] = value; }
        }

        public void Reset()
        {
            Value = _defaultValue;
            // ValueReset fires on every Reset, even when the value already equalled the default.
            var handler = ValueReset;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
