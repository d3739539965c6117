/*
 * Defines the placeholder that marks a path needing resolution, and three application-type
 * preference keys for the network mode flag, a current path and the stored path list.
 */
using System;
using System.Collections.Generic;
using Sollavo.Core.Metadata;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices.Network
{
    public class NetworkPreferences
    {
        /// <summary>
        /// Any stored path equal to this value (case-insensitively) is replaced by the resolver's
        /// path.
        /// </summary>
        public const string DefaultValueToResolve = "[$DEFAULTTORESOLVE$]";
        public static readonly MetadataKey NetworkMode = new MetadataKey
        {
            Name = "NetworkMode",
            PersistValue = true,
            IntrinsicType = typeof(bool),
            Metadata ={
                {PreferenceMetadata.Type, new Variant("Application")}
            }
        };

        /// <summary>
        /// Unlike the other two keys, this one has PersistValue set to false.
        /// </summary>
        public static readonly MetadataKey CurrentNetworkPath = new MetadataKey
        {
            Name = "CurrentNetworkPath",
            PersistValue = false,
            IntrinsicType = typeof(string),
            Metadata ={
                {PreferenceMetadata.Type, new Variant("Application")}
            }
        };

        /// <summary>
        /// Holds one list: element 0 is the selected path and the rest is history.
        /// </summary>
        public static readonly MetadataKey NetworkPathStorage = new MetadataKey
        {
            Name = "NetworkPathStorage",
            PersistValue = true,
            IntrinsicType = typeof (IEnumerable<string>),
            Metadata ={
                {PreferenceMetadata.Type, new Variant("Application")}
            }
        };
    }
}
