// Stand-in for the Unity engine's assets (UnityEngine: Resources, TextAsset, Texture, Texture2D,
// ImageConversion, RenderTexture, Sprite, Mesh, Material, Shader, Graphics, GL; UnityEngine.Rendering).
// Unity cannot run here: resources are files in one folder on disk, images are decoded with
// StbImageSharp, and there is no renderer (Graphics, GL, Material and Shader draw nothing).
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// Loads from Folder: TextAsset from .json, .txt or .bytes, Texture2D and Sprite from .png or
    /// .jpg. A host may also Add an asset under a path (a prefab, a clip); a component is loaded
    /// from its prefab. Anything else is null.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> added = new Dictionary<string, Object>();

        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// A prefab (a game object) is an asset, not a scene object: it gets no frames and scene
        /// loads keep it.
        /// </summary>
        public static void Add(string path, Object asset)
        {
            added[path] = asset;
            GameObject prefab = asset as GameObject ?? (asset as Component)?.gameObject;
            if (prefab != null) GameObject.all.RemoveAll(o => o.transform.Root == prefab.transform.Root);
        }

        public static T Load<T>(string path) where T : Object
        {
            if (added.TryGetValue(path, out var asset)) return asset as T ?? (asset as GameObject)?.GetComponent<T>();
            // Resource paths lie inside the resources folder; a rooted path names no resource.
            if (Path.IsPathRooted(path)) return null;
            string basePath = Path.Combine(Folder, path);
            if (typeof(T) == typeof(TextAsset))
            {
                foreach (var extension in new[] { ".json", ".txt", ".bytes" })
                {
                    if (File.Exists(basePath + extension)) return new TextAsset(File.ReadAllText(basePath + extension)) { name = Path.GetFileName(path) } as T;
                }
            }
            else if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Sprite))
            {
                foreach (var extension in new[] { ".png", ".jpg" })
                {
                    if (!File.Exists(basePath + extension)) continue;
                    var texture = new Texture2D(1, 1) { name = Path.GetFileName(path) };
                    if (!texture.LoadImage(File.ReadAllBytes(basePath + extension))) return null;
                    if (typeof(T) == typeof(Texture2D)) return texture as T;
                    return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) as T;
                }
            }
            return null;
        }

        public static void UnloadUnusedAssets() { }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }

        public override string ToString() => text;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    /// <summary>
    /// Pixels row by row from the bottom.
    /// </summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height);

        private void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color[newWidth * newHeight];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public void Apply() { }

        /// <summary>
        /// Reads from RenderTexture.active; with no renderer a render texture holds no pixels, so the
        /// area read becomes clear.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int x = 0; x < (int)source.width && destX + x < width; x++)
            {
                for (int y = 0; y < (int)source.height && destY + y < height; y++)
                {
                    SetPixel(destX + x, destY + y, Color.clear);
                }
            }
        }

        internal void SetImage(ImageResult image)
        {
            Resize(image.Width, image.Height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    SetPixel(x, y, new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]));
                }
            }
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Decodes a PNG or JPG into the texture, taking the image's size; false for other data.
        /// </summary>
        public static bool LoadImage(this Texture2D texture, byte[] data)
        {
            try
            {
                texture.SetImage(ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// No renderer: the sprite keeps its texture; the area, pivot and scale are not used.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, name = texture.name };
    }

    public class Mesh : Object
    {
        public Rendering.IndexFormat indexFormat;
        public Vector3[] vertices;
        public int[] triangles;
        public Vector2[] uv;
        public Vector2[] uv2;
        public Color[] colors;
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// The width of a mesh's vertex indices; 16 bits reach 65535 vertices.
    /// </summary>
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1,
    }
}
