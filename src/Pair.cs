/*
 * Mutable, serializable two-field tuple with value equality: two pairs are equal when both fields
 * are equal by Object.Equals.
 */
using System;

namespace Infrastructure
{
    [Serializable]
    public class Pair<First, Second>
    {
        public First first;
        public Second second;

        public Pair(First first, Second second)
        {
            this.first = first;
            this.second = second;
        }

        public static bool operator ==(Pair<First, Second> me, Pair<First, Second> other)
        {
            // Identical references, including two nulls, are equal; after that a single null is
            // unequal, and the casts to object below keep those checks from recursing into this
            // operator.
            if (object.ReferenceEquals(me, other))
            {
                return true;
            }

            if ((object)me == null || (object)other == null)
            {
                return false;
            }

            return me.Equals(other);
        }

        public static bool operator != (Pair<First, Second> me, Pair<First, Second> other)
        {
            return !(me == other);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is Pair<First, Second>))
            {
                return false;
            }

            return Equals((Pair<First, Second>)obj);
        }

        public bool Equals(Pair<First, Second> other)
        {
            return
                Object.Equals(first, other.first) &&
                Object.Equals(second, other.second);
        }

        public override int GetHashCode()
        {
            // Combines both field hashes with a multiplier so swapped values, such as (1, 2) and
            // (2, 1), usually hash differently.
            return (first.GetHashCode() * 19391) + second.GetHashCode();
        }
    }
}
