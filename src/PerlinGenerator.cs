/*
 * Static helpers for float noise grids: sampling Unity Perlin noise across a map, blending named
 * layers by weight, and rescaling a grid to the range 0 to 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Infrastructure
{
    public class PerlinGenerator
    {
        protected RandomGenerator random;

        public static float[,] GeneratePerlinMap(int sizeX, int sizeY, float frequency, RandomGenerator random = null)
        {
            if (random == null)
            {
                random = new RandomGenerator();
            }

            // Random offsets of up to 1000 noise units pick a different area of the noise for each
            // random value.
            float xval = random.GetRandomValue() * 1000;
            float yval = random.GetRandomValue() * 1000;

            float[,] map = new float[sizeX, sizeY];
            for (var x = 0; x < sizeX; x++)
            {
                for (var y = 0; y < sizeY; y++)
                {
                    // frequency sets how many noise units span the whole map, whatever its size;
                    // with sizeX 100 and frequency 4, x 50 samples offset + 2.
                    float normalizedX = xval + (float)x / sizeX * frequency;
                    float normalizedY = yval + (float)y / sizeY * frequency;
                    map[x, y] = Mathf.PerlinNoise(normalizedX, normalizedY);
                }
            }

            return map;
        }

        public static float[,] CombineMaps(int sizeX, int sizeY, Dictionary<string, float> weights, Dictionary<string, float[,]> maps)
        {
            return CombineMaps(sizeX, sizeY, weights, (string x) => maps[x]);
        }

        /// <summary>
        /// Each tile is the weighted sum over every entry in weights. mapGetter is called once per
        /// tile per layer, and each layer must be at least sizeX by sizeY. The Dictionary overload
        /// throws KeyNotFoundException for a missing name.
        /// </summary>
        public static float[,] CombineMaps(int sizeX, int sizeY, Dictionary<string, float> weights, Func<string, float[,]> mapGetter)
        {
            float[,] resultMap = new float[sizeX, sizeY];
            for (var x = 0; x < sizeX; x++)
            {
                for (var y = 0; y < sizeY; y++)
                {
                    resultMap[x, y] = 0;
                    foreach(var layerWeight in weights)
                    {
                        float[,] layerMap = mapGetter(layerWeight.Key);
                        resultMap[x, y] += layerMap[x, y] * layerWeight.Value;
                    }
                }
            }

            return resultMap;
        }

        /// <summary>
        /// Rescales linearly so the smallest value becomes 0 and the largest 1; with min 0.2 and
        /// max 0.6, 0.4 becomes 0.5. A flat map has range 0, so each value becomes 0/0, which is
        /// NaN for floats.
        /// </summary>
        public static float[,] NormalizeMap(int sizeX, int sizeY, float[,] map)
        {
            float minVal = float.MaxValue;
            float maxVal = float.MinValue;
            for (var x = 0; x < sizeX; x++)
            {
                for (var y = 0; y < sizeY; y++)
                {
                    minVal = Mathf.Min(minVal, map[x, y]);
                    maxVal = Mathf.Max(maxVal, map[x, y]);
                }
            }

            float rangeVal = maxVal - minVal;

            float[,] resultMap = new float[sizeX, sizeY];
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    resultMap[x, y] = (map[x, y] - minVal) / (rangeVal);
                }
            }

            return resultMap;
        }
    }
}
