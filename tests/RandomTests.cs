/*
 * Checks the seeded random helpers. It confirms that one seed replays the same mixed sequence of
 * draws, that drawn values stay within their ranges, that the memory-based pickers keep hit counts
 * near their chances, and that the multi-pickers handle zero weights and repeats as expected. Each
 * test seeds the shared generator through Utils.SetRandomSeed before drawing, so the exact counts
 * and picks asserted hold only for those seeds.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using Xunit;

namespace MobileBase
{
    public class RandomTests
    {
        /// <summary>
        /// Gives b three times the weight of a, so a should win about a quarter of the draws. The
        /// zero-weight "none" key is the one the asserts expect never to be picked by chance.
        /// </summary>
        private static readonly Dictionary<string, float> Weights = new() { ["a"] = 1, ["b"] = 3, ["none"] = 0 };

        /// <summary>
        /// Seeds the generator first and then builds new stateful pickers, so two calls with one
        /// seed start from identical state. Each of the 100 rounds records six boxed values
        /// (floats, ints, strings, bools), 600 in all, and Assert.Equal compares them element by
        /// element.
        /// </summary>
        private static List<object> Draws(int seed)
        {
            Utils.SetRandomSeed(seed);
            var boolMemory = new RandomBoolWithMemory();
            var selection = new RandomSelectionWithMemory<string>(Weights);
            var range = new RangeValue("2,4");
            var draws = new List<object>();
            for (int i = 0; i < 100; i++)
            {
                draws.Add(RandomGenerator.StaticFloat(-1, 1));
                draws.Add(range.GetRandomInt());
                draws.Add(range.GetRandomFloat());
                draws.Add(Utils.GetRandomByChances(Weights));
                draws.Add(boolMemory.GetBool(0.3f));
                draws.Add(selection.GetRandomKey());
            }
            return draws;
        }

        [Fact]
        public void OneSeedReproducesEveryDrawWithinItsRange()
        {
            var draws = Draws(11);
            Assert.Equal(draws, Draws(11));
            Assert.NotEqual(draws, Draws(12));
            // The floats come from StaticFloat(-1, 1) and from the "2,4" range, so the bound -1..4
            // covers both; bools and strings are filtered out by OfType.
            Assert.All(draws.OfType<float>(), x => Assert.InRange(x, -1f, 4f));
            // Both ends of an int range are drawn; a single value is always itself.
            Assert.Equal(new[] { 2, 3, 4 }, draws.OfType<int>().Distinct().OrderBy(x => x));
            Assert.Equal(7, new RangeValue(7.4f).GetRandomInt());
            Assert.DoesNotContain("none", draws.OfType<string>());
        }

        [Fact]
        public void MemoryKeepsHitsWithinOneOfTheChance()
        {
            Utils.SetRandomSeed(3);
            var memory = new RandomBoolWithMemory();
            // At a chance of 0.25, 400 calls would give 100 hits; the memory keeps the count at
            // 100 or 101. Earlier hits never make a zero chance return true.
            Assert.InRange(Enumerable.Range(0, 400).Count(_ => memory.GetBool(0.25f)), 100, 101);
            Assert.DoesNotContain(true, Enumerable.Range(0, 50).Select(_ => memory.GetBool(0)));

            var selection = new RandomSelectionWithMemory<string>(Weights);
            var picks = Enumerable.Range(0, 400).Select(_ => selection.GetRandomKey()).ToList();
            // The weight of a is 1 out of a total of 4, so 400 picks should give about 100 a's;
            // the band 95..105 allows for the remaining randomness.
            Assert.InRange(picks.Count(x => x == "a"), 95, 105);
            // Three recorded wins of b leave it below zero, so a is next for sure.
            selection.ResetChances(Weights);
            selection.SimulateChoices(new Dictionary<string, int> { ["b"] = 3 });
            Assert.Equal("a", selection.GetRandomKey());
            // Once a is filtered out, b is the only key left with a non-zero weight; a filter that
            // leaves only the zero-weight key gives null.
            Assert.Equal("b", selection.GetRandomKey(x => x != "a"));
            Assert.Null(selection.GetRandomKey(x => x == "none"));
        }

        [Fact]
        public void PickersSkipZeroWeightsAndDoNotRepeat()
        {
            Utils.SetRandomSeed(4);
            // A dictionary whose only key has weight zero yields null instead of that key.
            Assert.Null(Utils.GetRandomByChances(new Dictionary<string, float> { ["x"] = 0 }));
            // In this overload the weights come from a function; a gets 0, so b is certain.
            Assert.Equal("b", Utils.GetRandomByChances(new[] { "a", "b" }, x => x == "a" ? 0 : 1));
            // A pick's restrictions leave the pool, so fewer may come back.
            var pair = new Dictionary<string, float> { ["a"] = 1, ["b"] = 1 };
            // The restriction function returns both keys for every pick, so after the first pick
            // the pool is empty and only one of the two requested keys comes back.
            Assert.Single(Utils.GetMultiNonRecurringByChances(pair, 2, x => pair.Keys));
            // Asking for as many picks as there are keys returns every key, including the
            // zero-weight one, in the dictionary's own order.
            Assert.Equal(Weights.Keys, Utils.GetMultiNonRecurringByChances(Weights, 3));
            // Recurring picks may repeat a key, but all five land on a non-zero key.
            Assert.Equal(5, Utils.GetMultiByChancesRecurring(Weights, 5).Count(x => x != "none"));
            // Four picks from 0..8 without recurrence give four different values.
            Assert.Equal(4, Utils.GetMultiNonRecurringRandom(Enumerable.Range(0, 9), 4).Distinct().Count());
            // The least used option is picked.
            Assert.Equal("c", Utils.GetNonRecurringRandom(new[] { "a", "b", "c" }, new[] { "a", "a", "b" }));
        }
    }
}
