/*
 * Builds an RGBA texture whose four channels each hold a separate normalized Perlin map, scaled by
 * a square-shaped falloff and offset by 0.5. The static entry point wraps the frequency and the
 * two falloff shape values in a generator instance, allocates a texture without mipmaps and fills
 * it. The falloff map and the four noise maps are computed once up front and then combined per
 * pixel, and Apply uploads the pixels at the end.
 */
using UnityEngine;

namespace Infrastructure
{
    public class BlendNoiseTextureGenerator
    {
        /// <summary>
        /// Frequency handed to every Perlin map; falloutA and falloutB shape the curve in
        /// AdjustFalloutValue.
        /// </summary>
        private float blendTextureFrequency;
        private float falloutA;
        private float falloutB;

        public static Texture2D GenerateBlendNoiseTexture(int sizeX, int sizeY, float blendTextureFrequency, float falloutA, float falloutB)
        {
            var generator = new BlendNoiseTextureGenerator(blendTextureFrequency, falloutA, falloutB);
            var texture = new Texture2D(sizeX, sizeY, TextureFormat.RGBA32, false);
            generator.GenerateNoiseTexture(texture);
            return texture;
        }

        public BlendNoiseTextureGenerator(float blendTextureFrequency, float falloutA, float falloutB)
        {
            this.blendTextureFrequency = blendTextureFrequency;
            this.falloutA = falloutA;
            this.falloutB = falloutB;
        }

        private void GenerateNoiseTexture(Texture2D texture)
        {
            var falloutMap = GenerateFalloutMap(texture.width, texture.height);
            var perlinMaps = GetHeightMaps(4, blendTextureFrequency, texture.width, texture.height);
            for (int x = 0; x < texture.width; x++)
            {
                for (int y = 0; y < texture.height; y++)
                {
                    var falloutValue = falloutMap[x, y];
                    // All four channels of a pixel share one falloff value, so where it reaches 0
                    // at the border every channel is exactly 0.5.
                    texture.SetPixel(x, y, new Color(
                        perlinMaps[0][x, y] * falloutValue  + 0.5f,
                        perlinMaps[1][x, y] * falloutValue  + 0.5f,
                        perlinMaps[2][x, y] * falloutValue  + 0.5f,
                        perlinMaps[3][x, y] * falloutValue  + 0.5f));
                }
            }
            texture.Apply();
        }

        private float[,] GenerateFalloutMap(int width, int height)
        {
            var map = new float[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Maps columns and rows onto [-1, 1): x = 0 gives -1, x = width/2 gives 0, and
                    // the last column stays just under 1.
                    var xVal = x / (float)width * 2f - 1f;
                    var yVal = y / (float)height * 2f - 1f;
                    
                    var v = Mathf.Max(Mathf.Abs(xVal), Mathf.Abs(yVal)); //generate some abstract 4-sided circle
                    map[x, y] = 1f - Mathf.Clamp(AdjustFalloutValue(v), 0f, 1f); //bring closer to edge
                }
            }
            return map;
        }

        /// <summary>
        /// Curve over val in [0, 1]: for positive a and nonzero b, val = 0 gives 0 and val = 1
        /// gives 1. With a = 2, b = 1 and val = 0.5 it gives 0.25 / (0.25 + 0.25) = 0.5, so the map
        /// stores 1 - 0.5 = 0.5.
        /// </summary>
        private float AdjustFalloutValue(float val)
        {
            var a = falloutA;
            var b = falloutB;
            return Mathf.Pow(val, a) / (Mathf.Pow(val, a) + Mathf.Pow(b - b * val, a));
        }

        private float[][,] GetHeightMaps(int amount, float frequency, int sizeX, int sizeY)
        {
            var perlinMaps = new float[amount][,];
            for (int i = 0; i < amount; i++)
            {
                perlinMaps[i] = PerlinGenerator.NormalizeMap(sizeX, sizeY, PerlinGenerator.GeneratePerlinMap(sizeX, sizeY, frequency));
            }
            return perlinMaps;
        }
    }
}
