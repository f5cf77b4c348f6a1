using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// A grouping key wrapping one value (null allowed) with value equality.
    /// </summary>
    public readonly struct GroupingKey<T> : IEquatable<GroupingKey<T>>
    {
        /// <summary>
        /// Creates a key for the value.
        /// </summary>
        public GroupingKey(T value)
        {
            Value = value;
        }

        /// <summary>
        /// The wrapped value.
        /// </summary>
        public T Value { get; }

        /// <summary>
        /// True when both values are equal by the default comparer of T.
        /// </summary>
        public bool Equals(GroupingKey<T> other)
        {
            return EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        /// <summary>
        /// True when obj is a key with an equal value.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is GroupingKey<T> other && Equals(other);
        }

        /// <summary>
        /// Hash of the value; 0 for null.
        /// </summary>
        public override int GetHashCode()
        {
            return Value == null ? 0 : EqualityComparer<T>.Default.GetHashCode(Value);
        }
    }
}
