using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Keeps a time-weighted average of val over the last intervalsCount closed intervals, each
    /// interval seconds long. Until the first interval closes, Average is the first val seen.
    /// </summary>
    public class MovingAverageCounter
    {
        private float interval;
        private int intervalsCount;

        private Queue<float> intervals = new Queue<float>();
        private float currentIntervalVal = 0.0f;
        private float currentAverage = float.NaN;
        private float currentIntervalTime = 0.0f;

        public float Average { get => currentAverage; }

        public MovingAverageCounter(float interval, int intervalsCount)
        {
            this.interval = interval;
            this.intervalsCount = intervalsCount;
        }

        public void Reset()
        {
            currentIntervalVal = 0.0f;
            currentIntervalTime = 0.0f;
            currentAverage = float.NaN;

            intervals.Clear();
        }

        public void Count(float val, float time)
        {
            // A zero time adds nothing, and it would divide by zero in the split ratio below.
            if (time == 0.0f)
            {
                return;
            }

            // If no value, initialize to the first val
            if (float.IsNaN(currentAverage))
            {
                currentAverage = val;
            }

            currentIntervalTime += time;

            if (currentIntervalTime < interval)
            {
                // Simply add to current interval value
                currentIntervalVal += val * time;
            }
            else
            {
                // Example: interval 1, 0.8 s already counted, time 0.5. The total is 1.3 and the
                // ratio is (1 - 0.8) / 0.5 = 0.4, so 0.2 s goes to this interval and 0.3 s to the
                // next.
                float ratioOfIntervalInPrev = (interval - (currentIntervalTime - time)) / time;

                // ratioOfIntervalInPrev is how much time from the experienced time (time) actually belongs to
                // the current interval (the rest belongs to the next one).
                // It is used to scale val and thus bring it into the range of the current interval
                currentIntervalVal += val * time * ratioOfIntervalInPrev;

                // Create new interval, normalize it by dividing by interval length, in seconds
                float normalizedInterval = currentIntervalVal / interval;

                // Add current interval value to the queue (if we reached max we also dequeue)
                if (intervals.Count < intervalsCount)
                {
                    // With one entry, the incremental mean sets the average to exactly this
                    // interval, replacing the first-val seed.
                    intervals.Enqueue(normalizedInterval);

                    // Calculate average, the queue count equals the amount of intervals
                    currentAverage += (normalizedInterval - currentAverage) / intervals.Count;
                }
                else
                {
                    // Dequeue the last interval
                    float lastInterval = intervals.Dequeue();

                    // Add new interval
                    intervals.Enqueue(normalizedInterval);

                    // Calculate new interval diff and replace the value
                    float newIntervalDiff = normalizedInterval - lastInterval;
                    // Running update of a full window: the old value leaves and the new one
                    // enters, each weighted 1/count.
                    currentAverage += newIntervalDiff / intervals.Count;
                }

                // The next interval is the rest of the experienced time (time minus
                // the part we already used, which was ratioOfIntervalInPrev)
                currentIntervalVal = val * time * (1.0f - ratioOfIntervalInPrev);
                // Subtracting rather than zeroing keeps the overflow time counted toward the next
                // interval. Only one interval closes per call.
                currentIntervalTime -= interval;
            }
        }
    }
}
