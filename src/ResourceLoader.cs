/*
 * Loads assets of one Unity object type from Resources by path, returning null on a blank path or
 * a missing asset. Because the class is static and generic, each asset type has its own
 * alreadyWarned set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
    public static class ResourceLoader<ResType>
        where ResType : Object
    {
        public static HashSet<string> alreadyWarned = new HashSet<string>();

        public static ResType GetResource(string dir, string file, bool allowNull = false)
        {
            if (string.IsNullOrEmpty(dir))
            {
                Debug.LogError("Error: dir is null or empty: " + dir);
                return null;
            }

            if (string.IsNullOrEmpty(file))
            {
                Debug.LogError("Error: file is null or empty: " + dir + "/" + file);
                return null;
            }

            return GetResource($"{dir}/{file}", allowNull);
        }

        public static ResType GetResource(string path, bool allowNull = false)
        {
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogError("Error: resource name is null or empty");
                return null;
            }

            var resource = Resources.Load<ResType>(path);

            // allowNull marks a missing asset as expected and skips the warning; otherwise each
            // path is warned about only once per type, however often it is requested.
            if (resource == null && !allowNull)
            {
                if (!alreadyWarned.Contains(path))
                {
                    Debug.LogWarning(string.Format("Resource not found: {0} of type {1}", path, typeof(ResType).ToString()));
                    alreadyWarned.Add(path);
                }

                return null;
            }

            return resource;
        }
    }
}
