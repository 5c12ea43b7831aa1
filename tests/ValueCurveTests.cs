/*
 * Checks value curves parsed from one inline JSON config. RangeDefintions picks or blends values
 * by numeric key, StepGrowingValue sums a per-step rate, and MovingAverageCounter averages over
 * fixed intervals. The "speed" keys are listed out of order, and the asserts show lookups follow
 * numeric order.
 */
using System.Linq;
using Infrastructure;
using Xunit;

namespace MobileBase
{
    public class ValueCurveTests
    {
        private static readonly ConfigEntity Config = JsonConfigParser.ParseConfig(new[] { """
            { "speed": { "0": 1, "10": 3, "20": 4, "40": 0, "30": 2 },
              "damage": { "0": 2, "10": 5 },
              "spread": { "0": "1,2", "10": "3,6" },
              "cost": { "0": 2, "10": 5, "20": 1 },
              "late": { "5": 2 } }
            """ });

        [Fact]
        public void RangesGiveTheValueAtOrBelowAKeyAndBlendToTheNext()
        {
            var speed = Config.GetValue<RangeDefintions<float>>("speed");
            // -5 is below every key, so it takes key 0's value 1; 19.9 takes key 10's value 3, 35
            // takes key 30's value 2, and 99 takes key 40's value 0.
            Assert.Equal((1f, 3f, 3f, 2f, 0f), (speed.GetValue(-5), speed.GetValue(10), speed.GetValue(19.9f), speed.GetValue(35), speed.GetValue(99)));
            // 15 lies halfway from key 10 (3) to key 20 (4), giving 3.5; 35 lies halfway from key
            // 30 (2) to key 40 (0), giving 1; past the last key the value stays 0.
            Assert.Equal((3f, 3.5f, 1f, 0f), (speed.GetInbetweenFloat(10), speed.GetInbetweenFloat(15), speed.GetInbetweenFloat(35), speed.GetInbetweenFloat(99)));
            Assert.Equal(1f, speed.GetInbetweenFloat(-5));
            Assert.Equal(3.5f, new RangeDefintions<int>(Config.GetChild("damage")).GetInbetweenFloat(5));
            // At 5, halfway between "1,2" and "3,6", both ends blend, giving 2..4.
            var spread = new RangeDefintions<RangeValue>(Config.GetChild("spread"), (val, key) => new RangeValue((string)val)).GetInbetweenRange(5);
            Assert.Equal((2f, 4f), (spread.min, spread.max));
            var ranges = speed.GetAllRanges(5, 25);
            // The ranges are clipped to 5..25, and each carries the value at its start.
            Assert.Equal(new[] { "5-10", "10-20", "20-25" }, ranges.Select(x => x.Key.ToString()));
            Assert.Equal(new[] { 1f, 3f, 4f }, ranges.Select(x => x.Value));
        }

        [Fact]
        public void StepValuesAddUpEachRateUntilTheNextKey()
        {
            var cost = Config.GetValue<StepGrowingValue>("cost");
            // The rate is 2 for steps 0..9, 5 for 10..19 and 1 from 20 on: 5 steps give 10, 10
            // steps give 20, and 25 steps give 20 + 50 + 5 = 75. LastStep is 20, the last key.
            Assert.Equal((10f, 20f, 75f, 20), (cost.GetValue(5), cost.GetValue(10), cost.GetValue(25), cost.LastStep));
            // Steps before the first key take its rate from step 0.
            Assert.Equal(6f, Config.GetValue<StepGrowingValue>("late").GetValue(3));
        }

        [Fact]
        public void MovingAverageSplitsTimeAcrossIntervalsAndDropsTheOldest()
        {
            var counter = new MovingAverageCounter(1, 2);
            counter.Count(2, 0.75f);
            // A count lasting zero seconds adds nothing: the average stays 2 × 0.75 / 0.75 = 2.
            counter.Count(9, 0);
            Assert.Equal(2f, counter.Average);
            // 0.25 s of the 4 closes the first interval at 2.5; the other 0.25 s starts the next.
            counter.Count(4, 0.5f);
            Assert.Equal(2.5f, counter.Average);
            // The second interval totals 4 × 0.25 + 4 × 0.75 = 4, and the mean of 2.5 and 4 is
            // 3.25.
            counter.Count(4, 0.75f);
            Assert.Equal(3.25f, counter.Average);
            // A third interval of 0 pushes out the 2.5, leaving (4 + 0) / 2 = 2.
            counter.Count(0, 1);
            Assert.Equal(2f, counter.Average);
            counter.Reset();
            // After a reset there is nothing to average, so the result is NaN.
            Assert.True(float.IsNaN(counter.Average));
        }
    }
}
