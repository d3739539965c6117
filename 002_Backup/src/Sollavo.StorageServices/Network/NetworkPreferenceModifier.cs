/*
 * Rewrites the stored network path list in its selected-first layout, replacing the whole value on
 * each write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices.Network
{
    public static class NetworkPreferenceModifier
    {
        public static void UpdateSelectedPath(PreferenceRepository preferences, string path)
        {
            // The new path goes first. The existing history follows, so ["A","B"] updated with "C"
            // gives ["C","B"]. A single-entry list ["A"] gives ["C","A"], because its history is
            // ["A"].
            var paths = new List<Variant> { path };
            IEnumerable<Variant> values = NetworkPreferenceAccessor.NetworkPathHistory(preferences.Metadata[NetworkPreferences.NetworkPathStorage]).Select(Variant.Create);
            if (values.Any())
            {
                paths.AddRange(values);
            }
            preferences.Metadata[NetworkPreferences.NetworkPathStorage] = Variant.Create(paths);
        }

        public static void AddPathToHistory(PreferenceRepository preferences, string path)
        {
            Variant preferenceValue = preferences.Metadata[NetworkPreferences.NetworkPathStorage];
            IEnumerable<string> history = NetworkPreferenceAccessor.NetworkPathHistory(preferenceValue);

            // A path already present leaves the value untouched. For example, adding "A" to ["A"]
            // is a no-op, since the history of a single-entry list is that entry.
            if (history.Contains(path))
                return;

            // Rebuilds the list as selected, history, then the new path: ["A","B"] plus "C" gives
            // ["A","B","C"].
            var paths = new List<Variant> { NetworkPreferenceAccessor.SelectedNetworkPath(preferenceValue) };
            paths.AddRange(history.Select(Variant.Create));
            paths.Add(path);
            preferences.Metadata[NetworkPreferences.NetworkPathStorage] = Variant.Create(paths);
        }
    }
}
