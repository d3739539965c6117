/*
 * Identifies a metadata entry by name and carries its own nested metadata, such as the DevMode or
 * PreferenceType flags read elsewhere.
 */
using System;

namespace Sollavo.Core.Metadata
{
    public class MetadataKey : IEquatable<MetadataKey>
    {
        public MetadataKey()
        {
            Metadata = new DictionaryMetadata();
        }

        public string Name { get; set; }

        public bool PersistValue { get; set; }

        public Type IntrinsicType { get; set; }

        public DictionaryMetadata Metadata { get; private set; }

        public static bool operator ==(MetadataKey left, MetadataKey right)
        {
            // Handles null on either side: two nulls are equal, a single null is not, and
            // otherwise Equals decides.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(MetadataKey left, MetadataKey right)
        {
            return !(left == right);
        }

        public bool Equals(MetadataKey other)
        {
            // Only Name counts; IntrinsicType, PersistValue and the nested metadata are ignored,
            // so two keys with the same name but different types are equal.
            return !ReferenceEquals(other, null) && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MetadataKey);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}
