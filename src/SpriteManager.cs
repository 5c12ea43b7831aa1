/*
 * Supplies sprites and textures, preferring image files from active mods over built-in Resources
 * assets. A lookup takes the file name at the end of the requested path, searches each active
 * mod's Sprites folder for a .png and then a .jpg, and the first one that loads wins; if none
 * does, the path falls back to ResourceLoader. The outcome per path is remembered for the
 * manager's lifetime, so each path is searched on disk once, mod files added for it later are not
 * seen, and a path first loaded as the other type is reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Infrastructure
{
    public class SpriteManager : MonoBehaviour
    {
        private static SpriteManager _instance;
        private Dictionary<string, UnityEngine.Object> externalSpritesDict = new Dictionary<string, UnityEngine.Object>();
        private Dictionary<string, bool> hasModOptionDict = new Dictionary<string, bool>();

        public static SpriteManager InstanceWithoutCreate { get => _instance; }

        /// <summary>
        /// Creates a host GameObject on first access; InstanceWithoutCreate returns the current
        /// instance, possibly null, without doing so.
        /// </summary>
        public static SpriteManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    Debug.Log("Instantiating SpriteManager");
                    _instance = (new GameObject("SpriteManager")).AddComponent<SpriteManager>();
                }

                return _instance;
            }
        }

        public T GetSpriteOrTexture<T>(string reqPath, bool allowNull) where T : UnityEngine.Object
        {
            // Caches under the requested path, not the file path, so later requests for the same
            // path hit the cache.
            T DoFetch(string fp)
            {
                T data = LoadFromFile<T>(fp);
                if (data != null)
                {
                    hasModOptionDict[reqPath] = true;
                    externalSpritesDict[reqPath] = data;
                    return data;
                }
                return null;
            }

            // A blank path skips the mod search and lets ResourceLoader log and return null.
            if (string.IsNullOrEmpty(reqPath))
            {
                return ResourceLoader<T>.GetResource(reqPath, allowNull);
            }

            if (hasModOptionDict.ContainsKey(reqPath))
            {
                if (hasModOptionDict[reqPath])
                {
                    // A cached object of the requested type is reused. A Sprite after a texture of
                    // the same path, or the reverse, falls through and reloads from the mod folder.
                    if (externalSpritesDict[reqPath] is T cached)
                    {
                        return cached;
                    }
                }
                else
                {
                    return ResourceLoader<T>.GetResource(reqPath, allowNull);
                }
            }

            // Only the part after the last slash or backslash is matched, so e.g. UI/Icons/coin
            // looks for Sprites/coin.png in each mod.
            int fileNameIdx = reqPath.Replace('\\', '/').LastIndexOf('/');
            string fileName = reqPath.Substring(fileNameIdx + 1);

            foreach (MyModInfo mod in GameSpecificConnector.GameConfig.ModUtils.ActiveMods)
            {
                string fileBasePath = mod.modFolder + Path.DirectorySeparatorChar + "Sprites" + Path.DirectorySeparatorChar + fileName;
                string pngFilePath = fileBasePath + ".png";
                if (File.Exists(pngFilePath))
                {
                    T data = DoFetch(pngFilePath);

                    if (data != null)
                    {
                        return data;
                    }
                }

                string jpgFilePath = fileBasePath + ".jpg";
                if (File.Exists(jpgFilePath))
                {
                    T data = DoFetch(jpgFilePath);

                    if (data != null)
                    {
                        return data;
                    }
                }
            }

            // Records that no mod supplies this path, so later requests go straight to Resources.
            hasModOptionDict[reqPath] = false;
            return ResourceLoader<T>.GetResource(reqPath, allowNull);
        }

        private T LoadFromFile<T>(string filePath) where T : UnityEngine.Object
        {
            if (typeof(T) != typeof(Texture2D) && typeof(T) != typeof(Sprite))
            {
                Utils.LogException("Incorrect type in SpriteManager: " + typeof(T).Name);
                return null;
            }

            try
            {
                var fileData = File.ReadAllBytes(filePath);
                // LoadImage replaces the placeholder 1x1 texture with the decoded image and its
                // real size.
                var tex2D = new Texture2D(1, 1);
                tex2D.LoadImage(fileData);

                if (typeof(T) == typeof(Sprite))
                {
                    // Uses the whole texture, a pivot at its bottom-left corner and 128 pixels per
                    // world unit.
                    return (T)(object)Sprite.Create(tex2D, new Rect(0.0f, 0.0f, tex2D.width, tex2D.height), new Vector2(0.0f, 0.0f), 128.0f);
                }
                else
                {
                    return (T)(object)tex2D;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error in loading image from file");
                Debug.LogException(e);
                return null;
            }
        }

        public Sprite GetSprite(string reqPath, bool allowNull)
        {
            return GetSpriteOrTexture<Sprite>(reqPath, allowNull);
        }

        public Texture2D GetTexture(string reqPath, bool allowNull)
        {
            return GetSpriteOrTexture<Texture2D>(reqPath, allowNull);
        }
    }
}
