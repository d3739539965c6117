/*
 * Immutable value wrapper around a raw object such as a string, Guid, byte array or Variant list,
 * optionally tagged with an application type number and extra data. Typed As... properties convert
 * the raw value or throw. CompareTo orders raw value, then type number, then extra data, and it
 * also defines equality. AsObject exposes the plain value, or a ComplexValue wrapper when tags are
 * present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Sollavo.Core.Values
{
    public class Variant : IComparable<Variant>, IEquatable<Variant>
    {
        /// <summary>
        /// Empty wraps null; IsEmpty checks only the raw value, so a tagged null also reads as
        /// empty.
        /// </summary>
        public static readonly Variant Empty = new Variant((object)null);

        private readonly object _value;
        private readonly int? _appTypeNum;
        private readonly Variant _extraData;

        public Variant(string value) : this((object)value)
        {
        }

        private Variant(object value, int? appTypeNum = null, Variant extraData = null)
        {
            _value = value;
            _appTypeNum = appTypeNum;
            _extraData = extraData;
        }

        public static implicit operator Variant(string value)
        {
            return new Variant(value);
        }

        public static explicit operator Variant(Guid value)
        {
            return new Variant(value);
        }

        public static Variant Create<T>(T value)
        {
            return CreateFromObject(value);
        }

        public static Variant CreateFromObject(object value)
        {
            var variant = value as Variant;
            if (variant != null)
            {
                return variant;
            }

            var list = value as IEnumerable<Variant>;
            // Any IEnumerable<Variant> is copied into an array, so later changes to the source do
            // not show; AsValueList recognises only that array form.
            return new Variant(list != null ? list.ToArray() : value);
        }

        public static Variant CreateAppDefinedValue(int appTypeNum, Variant value)
        {
            // Only the argument's raw value is kept; its own type number and extra data are
            // dropped, and null becomes an empty value.
            return new Variant((value ?? Empty)._value, appTypeNum);
        }

        public static Variant CreateEnhancedValue(Variant value, Variant extraData)
        {
            return new Variant((value ?? Empty)._value, null, extraData);
        }

        public object AsObject
        {
            get
            {
                if (_appTypeNum == null && _extraData == null)
                {
                    return _value;
                }

                // Tagged values become a ComplexValue whose null fields are left out when
                // serialised with Json.NET.
                return new ComplexValue { AppTypeNum = _appTypeNum, Value = new Variant(_value), ExtraData = _extraData };
            }
        }

        public bool IsEmpty
        {
            get { return _value == null; }
        }

        public bool IsString
        {
            get { return _value is string; }
        }

        public string AsString
        {
            get
            {
                // Lists and byte arrays have no string form and throw; null gives "", and other
                // values use the invariant culture, so 1.5 gives "1.5" everywhere.
                if (_value is Variant[] || _value is byte[])
                {
                    throw new InvalidCastException("A " + _value.GetType().Name + " value is not a string.");
                }

                return _value == null ? string.Empty : Convert.ToString(_value, CultureInfo.InvariantCulture);
            }
        }

        public bool AsBool
        {
            // Null is false; other values go through Convert.ToBoolean, so a string must read
            // "True" or "False" in any letter case, and the number 0 gives false.
            get { return _value != null && Convert.ToBoolean(_value, CultureInfo.InvariantCulture); }
        }

        public Guid AsGuid
        {
            // Non-Guid values are parsed from their string form, so an empty value throws
            // FormatException.
            get { return _value is Guid ? (Guid)_value : Guid.Parse(AsString); }
        }

        public IEnumerable<Variant> AsValueList
        {
            get
            {
                if (_value != null && !(_value is Variant[]))
                {
                    throw new InvalidCastException("A " + _value.GetType().Name + " value is not a list.");
                }

                return (Variant[])_value ?? Enumerable.Empty<Variant>();
            }
        }

        public int CompareTo(Variant other)
        {
            if (ReferenceEquals(other, null))
            {
                return 1;
            }

            var result = CompareValues(_value, other._value);
            if (result == 0)
            {
                // Nullable.Compare puts a missing type number before any present one.
                result = Nullable.Compare(_appTypeNum, other._appTypeNum);
            }

            // Extra data is compared only when either side has some, with a missing side treated
            // as Empty.
            if (result == 0 && (_extraData != null || other._extraData != null))
            {
                result = (_extraData ?? Empty).CompareTo(other._extraData ?? Empty);
            }

            return result;
        }

        public bool Equals(Variant other)
        {
            return CompareTo(other) == 0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Variant);
        }

        public override int GetHashCode()
        {
            var list = _value as Variant[];
            if (list != null)
            {
                // Starts at 17 and folds in each element as hash * 31 + itemHash; overflow wraps
                // in the default unchecked context.
                return list.Aggregate(17, (hash, item) => hash * 31 + item.GetHashCode());
            }

            var bytes = _value as byte[];
            if (bytes != null)
            {
                // Byte arrays hash by content through Base64, matching CompareValues, which also
                // compares their Base64 forms.
                return Convert.ToBase64String(bytes).GetHashCode();
            }

            return _value == null ? 0 : _value.GetHashCode();
        }

        private static int CompareValues(object left, object right)
        {
            if (left == null || right == null)
            {
                // Null sorts first: null against 5 gives 0 - 1 = -1, and two nulls give 0.
                return (left == null ? 0 : 1) - (right == null ? 0 : 1);
            }

            if (left.GetType() != right.GetType())
            {
                // Mixed types sort by their full type names, so an int (System.Int32) sorts before
                // a string (System.String), and 1 and 1L never compare equal.
                return string.CompareOrdinal(left.GetType().FullName, right.GetType().FullName);
            }

            var leftList = left as Variant[];
            if (leftList != null)
            {
                var rightList = (Variant[])right;
                var result = leftList.Zip(rightList, (l, r) => l.CompareTo(r)).FirstOrDefault(c => c != 0);
                // Elements are compared pairwise; if the shared prefix matches, the shorter list
                // sorts first, so [a, b] comes before [a, b, c].
                return result != 0 ? result : leftList.Length - rightList.Length;
            }

            if (left is string)
            {
                return string.CompareOrdinal((string)left, (string)right);
            }

            var leftBytes = left as byte[];
            if (leftBytes != null)
            {
                return string.CompareOrdinal(Convert.ToBase64String(leftBytes), Convert.ToBase64String((byte[])right));
            }

            // Any other type must implement IComparable, or this cast throws InvalidCastException.
            return ((IComparable)left).CompareTo(right);
        }

        private class ComplexValue
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public int? AppTypeNum { get; set; }

            public Variant Value { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public Variant ExtraData { get; set; }
        }
    }
}
