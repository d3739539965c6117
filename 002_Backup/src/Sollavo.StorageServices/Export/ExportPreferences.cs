/*
 * Defines persisted preference keys for export settings. Extension methods read them from a
 * PreferenceRepository and fall back to defaults when a key has no value.
 */
using System;
using System.IO;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;

namespace Sollavo.StorageServices.Export
{
    public static class ExportPreferences
    {
        public static readonly MetadataKey ExportLocation = new MetadataKey { Name = "ExportLocation", IntrinsicType = typeof(string), PersistValue = true };
        public static readonly MetadataKey ExportExtension = new MetadataKey { Name = "ExportExtension", IntrinsicType = typeof(string), PersistValue = true };
        public static readonly MetadataKey ExportToLegacyLocation = new MetadataKey { Name = "ExportToLegacyLocation", IntrinsicType = typeof(string), PersistValue = true };

        public static string GetExportLocation(this PreferenceRepository preferences)
        {
            var location = "";

            // With no stored value, the user's Personal folder is the default. Either way,
            // Path.GetFullPath makes the result absolute, resolving a relative stored value
            // against the current directory.
            if (!preferences.Metadata.HasValue(ExportLocation))
            {
                location = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                location = preferences.Metadata[ExportLocation].AsString;
            }

            return Path.GetFullPath(location);
        }

        public static string GetExportToLegacyLocation(this PreferenceRepository preferences)
        {
            var location = "";

            // Same fallback and normalisation as GetExportLocation, but reading the separate
            // legacy-location key.
            if (!preferences.Metadata.HasValue(ExportToLegacyLocation))
            {
                location = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                location = preferences.Metadata[ExportToLegacyLocation].AsString;
            }

            return Path.GetFullPath(location);
        }

        public static string GetExportExtension(this PreferenceRepository preferences)
        {
            if (!preferences.Metadata.HasValue(ExportExtension))
            {
                // The default is built by concatenation: the last two characters of the constant's
                // text go between the literal prefix and suffix, giving ".atx16Export".
                return ".atx" + 2016.ToString().Substring(2) + "Export";
            }

            // A stored value is returned as is, with no check for a leading dot.
            return preferences.Metadata[ExportExtension].AsString;
        }
    }
}
