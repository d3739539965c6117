/*
 * Wraps a Guid as a formset identity with value semantics. Equality, hashing, ordering and text
 * output all delegate to the Guid, so two instances holding the same Guid are equal and
 * interchangeable as dictionary keys.
 */
using System;

namespace Sollavo.Runtime.Structure.Forms.Client
{
    public class FormsetId : IComparable<FormsetId>, IEquatable<FormsetId>
    {
        public FormsetId(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; private set; }

        public int CompareTo(FormsetId other)
        {
            // A null other counts as smaller, so nulls sort before every identifier.
            return ReferenceEquals(other, null) ? 1 : Id.CompareTo(other.Id);
        }

        public bool Equals(FormsetId other)
        {
            return !ReferenceEquals(other, null) && Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FormsetId);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
