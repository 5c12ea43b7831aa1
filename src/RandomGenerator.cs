/*
 * Wraps System.Random behind a lazily created shared instance and static helpers, while separate
 * instances can be built with a fixed seed for reproducible sequences.
 */
using System;
using UnityEngine;

namespace Infrastructure
{
    [Serializable]
    public class RandomGenerator
    {
        public static RandomGenerator _instance = null;
        public System.Random random;

        public static RandomGenerator Instance => _instance ??= new RandomGenerator();

        public RandomGenerator()
        {
            // The default instance takes its seed from Unity's global random state, so seeding
            // that state first also fixes this sequence.
            random = new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        }

        public RandomGenerator(int seed)
        {
            random = new System.Random(seed);
        }

        public float GetRandomValue()
        {
            return (float)random.NextDouble();
        }

        public float RangeFloat(float min, float max)
        {
            // Scales a value from NextDouble, which is below 1, onto the span; e.g. min 2, max 5
            // and a draw of 0.5 give 3.5.
            var range = max - min;
            return (GetRandomValue() * range) + min;
        }

        public int RangeInt(int min, int maxExclusive)
        {
            return random.Next(min, maxExclusive);
        }

        public void SetSeed(int seed)
        {
            random = new System.Random(seed);
        }

        public static float StaticRandomValue() { return Instance.GetRandomValue(); }
        public static float StaticFloat(float min, float max) { return Instance.RangeFloat(min, max); }
        public static int StaticInt(int min, int maxExclusive) { return Instance.RangeInt(min, maxExclusive); }
    }
}
