/*
 * Returns random booleans whose odds rise after each miss: each call adds chance to an accumulator
 * and succeeds when a uniform roll is at most it, subtracting one on success. With chance 0.25, a
 * fourth call after three misses always succeeds.
 */
using System;
using UnityEngine;

namespace Infrastructure
{
    [Serializable]
    public class RandomBoolWithMemory
    {
        private float accumulated;

        public RandomBoolWithMemory()
        {
            ResetChances();
        }

        public void ResetChances()
        {
            accumulated = 0;
        }

        public bool GetBool(float chance)
        {
            accumulated += chance;

            bool result = UnityEngine.Random.value <= accumulated && chance > 0 && accumulated > 0;
            if (result)
            {
                accumulated -= 1;
            }

            return result;
        }
    }
}
