/*
 * Keeps a one-to-one mapping readable from either side by holding two dictionaries that Add and
 * Remove change together. Dict1 and Dict2 expose the inner dictionaries directly, so editing them
 * bypasses that pairing.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure
{
    [Serializable]
    public class TwoWayDict<T1, T2>
    {
        protected Dictionary<T1, T2> firstToSecond = new Dictionary<T1, T2>();
        protected Dictionary<T2, T1> secondToFirst = new Dictionary<T2, T1>();

        public Dictionary<T1, T2> Dict1 => firstToSecond;
        public Dictionary<T2, T1> Dict2 => secondToFirst;

        public void Add(T1 t1, T2 t2)
        {
            // Both sides are checked before either dictionary is written, so a rejected duplicate
            // leaves the mapping unchanged.
            if (firstToSecond.ContainsKey(t1))
            {
                throw new InvalidOperationException("Trying to add a T1 that already exists");
            }
            if (secondToFirst.ContainsKey(t2))
            {
                throw new InvalidOperationException("Trying to add a T2 that already exists");
            }

            firstToSecond[t1] = t2;
            secondToFirst[t2] = t1;
        }

        public void Remove(T1 t1)
        {
            // Removing an absent key does nothing; a present key also removes its partner from the
            // other dictionary.
            if (!firstToSecond.TryGetValue(t1, out T2 second))
            {
                return;
            }

            firstToSecond.Remove(t1);
            secondToFirst.Remove(second);
        }

        public void Remove(T2 t2)
        {
            if (!secondToFirst.TryGetValue(t2, out T1 first))
            {
                return;
            }

            firstToSecond.Remove(first);
            secondToFirst.Remove(t2);
        }
    }
}
