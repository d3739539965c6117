/*
 * Reads the stored network path list, whose first element is the selected path and whose remaining
 * elements are the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices.Network
{
    public static class NetworkPreferenceAccessor
    {
        public static string SelectedNetworkPath(Variant preferenceValue)
        {
            if (preferenceValue == null || preferenceValue.IsEmpty)
            {
                // Returning the placeholder rather than null lets callers pass the result straight
                // to RequiresResolving.
                return NetworkPreferences.DefaultValueToResolve;
            }

            IEnumerable<Variant> values = preferenceValue.AsValueList;
            if (!values.Any())
            {
                return NetworkPreferences.DefaultValueToResolve;
            }

            return values.First().AsString;
        }

        public static IEnumerable<string> NetworkPathHistory(Variant preferenceValue)
        {
            if (preferenceValue == null || preferenceValue.IsEmpty)
            {
                return Enumerable.Empty<string>();
            }

            var values = preferenceValue.AsValueList.Select(s => s.AsString).ToList();
            // With zero or one element, the history is just the selected path: ["A"] gives ["A"],
            // and an empty list gives [placeholder].
            if (values.Count <= 1)
            {
                return new string[1] { NetworkPreferenceAccessor.SelectedNetworkPath(preferenceValue) };
            }

            // Drops the selected entry, so ["A","B","C"] yields ["B","C"].
            values.RemoveAt(0);
            return values;
        }
    }
}
