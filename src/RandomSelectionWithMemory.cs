/*
 * Picks keys at random in proportion to configured weights while steering the long-run pick counts
 * toward those weights. Every pick first adds each eligible key's weight to its running score,
 * draws among keys with positive scores, then takes the total added back off, mostly from the
 * winner as set by accuracy and the rest from every eligible key in proportion to its weight.
 * SimulateChoices feeds known past picks through the same bookkeeping.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    [Serializable]
    public class RandomSelectionWithMemory<T>
    {
        Dictionary<T, float> currentChances;
        Dictionary<T, float> chances;

        float accuracy;

        public RandomSelectionWithMemory(Dictionary<T, float> chances, float accuracy = 1.0f)
        {
            ResetChances(chances);
            this.accuracy = Mathf.Clamp(accuracy, 0.0f, 1.0f);
        }

        public void ResetChances(Dictionary<T, float> chances, float newAccuracy = float.NaN)
        {
            // Copies the weights and zeroes every score, so later changes to the caller's
            // dictionary have no effect.
            this.chances = new Dictionary<T, float>(chances);
            this.currentChances = new Dictionary<T, float>();

            foreach (T key in chances.Keys)
            {
                this.currentChances[key] = 0;
            }

            // NaN means keep the current accuracy; any other value is clamped to 0..1.
            this.accuracy = !float.IsNaN(newAccuracy) ? Mathf.Clamp(newAccuracy, 0.0f, 1.0f) : accuracy;
        }

        public T GetRandomKey(Func<T, bool> isKeyEnabled = null)
        {
            // First, add values to score of all keys
            float totalAddedScore = 0.0f;
            float totalCurrentSum = 0.0f;
            List<T> candidates = new List<T>();

            foreach (T key in chances.Keys)
            {
                // A null filter enables every key; keys with zero or negative weight never gain
                // score or become candidates.
                if (isKeyEnabled?.Invoke(key) != false)
                {
                    float curValueToAdd = chances[key];
                    if (curValueToAdd > 0.0f)
                    {
                        currentChances[key] += curValueToAdd;
                        totalAddedScore += curValueToAdd;

                        if (currentChances[key] > 0.0f)
                        {
                            candidates.Add(key);
                            totalCurrentSum += currentChances[key];
                        }
                    }
                }
            }

            // Returns default(T) when no enabled key has a positive score; weight added above is
            // kept.
            if (candidates.Count == 0)
            {
                return default(T);
            }

            float curChoice = UnityEngine.Random.value * totalCurrentSum;

            // Next, find a random winner based on positive scores
            foreach (T key in candidates)
            {
                if (curChoice < currentChances[key])
                {
                    AdjustAndNormalize(key, totalAddedScore, isKeyEnabled);
                    return key;
                }

                curChoice -= currentChances[key];
            }

            // We should never get here
            Debug.LogError("Didn't choose any random key. this shouldn't happen");
            // This fallback returns the first candidate without adjusting any score.
            return candidates[0];
        }

        public void SimulateChoices(Dictionary<T, int> choices)
        {
            foreach (var pair in choices)
            {
                for (int i = 0; i < pair.Value; i++)
                {
                    SimulateChoice(pair.Key);
                }
            }
        }

        public void SimulateChoice(T choice)
        {
            // Add value to all keys
            float totalAddedScore = 0;
            foreach (T key in chances.Keys)
            {
                float curValueToAdd = chances[key];
                if (curValueToAdd > 0.0f)
                {
                    currentChances[key] += curValueToAdd;
                    totalAddedScore += curValueToAdd;
                }
            }

            // Simulated picks treat every key as enabled, both when adding weight and when
            // reducing.
            AdjustAndNormalize(choice, totalAddedScore, (_) => true);
        }

        /// <summary>
        /// With weights A=3, B=1 and accuracy 1, the first call raises scores to 3 and 1; if A wins
        /// it drops by the total 4 to -1, so the next call sees A=2, B=2. Across enabled keys the
        /// added weight and these reductions sum to zero.
        /// </summary>
        protected void AdjustAndNormalize(T selectedKey, float totalAddedScore, Func<T, bool> isKeyEnabled)
        {
            // Adjust selected key by the accuracy share of the added score
            currentChances[selectedKey] -= totalAddedScore * accuracy;
            if (accuracy >= 1.0f) return;

            // If accuracy < 1.0f, adjust all enabled keys with the remaining share
            float amountToReduce = 1.0f - accuracy;
            foreach ((T key, float chance) in chances)
            {
                if (isKeyEnabled?.Invoke(key) != false && chance > 0.0f)
                {
                    currentChances[key] -= chance * amountToReduce;
                }
            }
        }
    }
}
