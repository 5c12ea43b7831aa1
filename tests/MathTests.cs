/*
 * Pins down the numeric helpers in Utils with fixed inputs and expected outputs: rounding to long
 * and int, seeded random rounding, a four-step ease, angle and Euler wrapping, curve blending and
 * tolerance comparisons. The tests share no state, except that the random checks rely on
 * SetRandomSeed being called first inside the same test.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;
using Xunit;

namespace MobileBase
{
    public class MathTests
    {
        [Fact]
        public void RoundingFollowsItsOwnRules()
        {
            Assert.Equal((3L, 3L, -2L, 2L), (Utils.Ceil(2.3f), Utils.Ceil(2.7f), Utils.Ceil(-2.3f), Utils.Ceil(2f)));
            Assert.Equal((2L, -3L, 4L), (Utils.Floor(2.7f), Utils.Floor(-2.3f), Utils.Floor(4f)));
            // Round(2.5) gives 2 and Round(3.5) gives 4, so halves go to the even neighbour rather
            // than always up.
            Assert.Equal((2L, 4L), (Utils.Round(2.5f), Utils.Round(3.5f)));
            // 2.4995 rounds up to 3 while 2.49 stays at 2, so a value a hair below a half is
            // treated as a half and goes up.
            Assert.Equal((3, 2), (Utils.RoundToIntFixInaccuracyUp(2.4995f), Utils.RoundToIntFixInaccuracyUp(2.49f)));
            // In the Down variant an exact 2.5 stays at 2, and only 2.51 moves to 3.
            Assert.Equal((2, 3), (Utils.RoundToIntFixInaccuracyDown(2.5f), Utils.RoundToIntFixInaccuracyDown(2.51f)));
            // Seeding first makes the two single draws below repeatable; without it the next
            // assertion could fail at random.
            Utils.SetRandomSeed(1);
            Assert.Equal((2, 3), (Utils.RoundToRandomInt(2.005f), Utils.RoundToRandomInt(2.995f)));
            // A thousand draws of 2.3 must sum to about 2300, so the fraction 0.3 acts as the
            // chance of rounding up; the window of 50 either side allows for sampling spread.
            Assert.InRange(Enumerable.Range(0, 1000).Sum(_ => Utils.RoundToRandomInt(2.3f)), 2250, 2350);
        }

        [Fact]
        public void EaseAccelerates()
        {
            float Ease(float t) => Utils.GetEaseValue(t, 10, 20, 4);
            // Start 10, change 20, duration 4: t=1 gives only an eighth of the change (12.5), t=2
            // gives half (20) and t=3 mirrors t=1 (27.5), so the value is slow at both ends.
            Assert.Equal(new[] { 10f, 12.5f, 20f, 27.5f, 30f }, new[] { 0f, 1, 2, 3, 4 }.Select(Ease));
        }

        [Fact]
        public void AnglesAndEulersWrapTheShortWay()
        {
            var angles = new[] { new Vector3(0, 0, 1), new Vector3(1, 0, 0), new Vector3(0, 0, -1), new Vector3(-1, 0, 0) }.Select(Utils.AngleFromVector);
            // Rounding removes float error; the angle runs from +z towards +x, so -x gives 270
            // rather than -90.
            Assert.Equal(new[] { 0f, 90f, 180f, 270f }, angles.Select(Mathf.Round));
            // From 350 to 30 halfway gives 10: the blend crosses 360/0 along the 40-degree short
            // arc, not the 320-degree long one.
            Assert.True(Utils.Vectors3Equal(new Vector3(0, 10, 0), Utils.LerpEuler(new Vector3(0, 350, 0), new Vector3(0, 30, 0), 0.5f)));
            // From 20 to -50 the short arc is 70 degrees backwards; its midpoint, -15, comes out
            // as 345.
            Assert.True(Utils.Vectors3Equal(new Vector3(0, 345, 0), Utils.LerpEuler(new Vector3(0, 20, 0), new Vector3(0, -50, 0), 0.5f)));
            // -30 becomes 330 and -360 becomes 0, while 10 is left as it is.
            Assert.Equal(new Vector3(330, 10, 0), new Vector3(-30, 10, -360).MakePositiveEuler());
        }

        [Fact]
        public void CurvesBlendValuesAndTangentsOnTheTargetsTimes()
        {
            var curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(2, 0));
            var from = new AnimationCurve(new Keyframe(0, 0, 0, 2), new Keyframe(1, 10));
            var to = new AnimationCurve(new Keyframe(0, 10, 4, 4), new Keyframe(1, 20));
            // The target keeps its own key times 0 and 2 while taking values and tangents a
            // quarter of the way from 'from' to 'to', matched by key index: value 0 to 10 gives
            // 2.5, inTangent 0 to 4 gives 1, outTangent 2 to 4 gives 2.5.
            Utils.LerpCurves(0.25f, curve, from, to);
            Assert.Equal((0f, 2.5f, 1f, 2.5f), (curve[0].time, curve[0].value, curve[0].inTangent, curve[0].outTangent));
            Assert.Equal((2f, 12.5f), (curve[1].time, curve[1].value));
        }

        [Fact]
        public void VectorsAndFloatsCompareWithinTolerance()
        {
            // The vector tolerance lies between 0.03 and 0.04 per component; the float tolerance
            // lies between 0.00005 and 0.0002.
            Assert.Equal((true, false), (Utils.Vectors2Equal(Vector2.zero, new Vector2(0.03f, 0)), Utils.Vectors2Equal(Vector2.zero, new Vector2(0.04f, 0))));
            Assert.Equal((true, false), (Utils.Vectors3Equal(Vector3.one, new Vector3(1, 1.03f, 1)), Utils.Vectors3Equal(Vector3.one, new Vector3(1, 1, 1.04f))));
            Assert.Equal((true, false), (Utils.FloatEqual(1, 1.00005f), Utils.FloatEqual(1, 1.0002f)));
            // The same float tolerance applies to ordering: 1.00005 counts as equal to 1, so it is
            // not greater and 1 is "greater or equal" to it, while 1.0002 is greater.
            Assert.Equal((true, false, true), (Utils.FloatGreaterOrEqual(1, 1.00005f), Utils.FloatGreater(1.00005f, 1), Utils.FloatGreater(1.0002f, 1)));
            Assert.Equal((true, false), (Utils.CreateVector2Nan().IsNan(), Vector3.zero.IsNan()));
        }
    }
}
