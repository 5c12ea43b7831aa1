/*
 * Gathers general helper extensions: replacing UI event listeners, enumerable and dictionary
 * shortcuts, nested-dictionary bookkeeping, transform and canvas helpers, and interpolation over
 * RangeDefintions. The methods keep no state of their own; the only shared data they use is the
 * empty list from EmptyEnumerables and Unity's global Random in RandomizeOrder.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Infrastructure
{
    public static class ExtensionUtils
    {
        /// <summary>
        /// This and the following setters replace every listener added from code with the given
        /// one, or leave none when it is null; listeners set up in the Inspector are not removed by
        /// RemoveAllListeners.
        /// </summary>
        public static void SetOnClick(this Button button, UnityEngine.Events.UnityAction onClick)
        {
            button.onClick.RemoveAllListeners();
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }
        }
        
        public static void SetOnValueChanged(this UnityEngine.UI.InputField input, UnityEngine.Events.UnityAction<string> onChange)
        {
            input.onValueChanged.RemoveAllListeners();
            if (onChange != null)
            {
                input.onValueChanged.AddListener(onChange);
            }
        }
        
        public static void SetOnValueChanged(this Toggle input, UnityEngine.Events.UnityAction<bool> onChange)
        {
            input.onValueChanged.RemoveAllListeners();
            if (onChange != null)
            {
                input.onValueChanged.AddListener(onChange);
            }
        }

		public static void SetOnEndEdit(this UnityEngine.UI.InputField input, UnityEngine.Events.UnityAction<string> onChange)
		{
			input.onEndEdit.RemoveAllListeners();
			if (onChange != null)
			{
				input.onEndEdit.AddListener(onChange);
			}
		}

        public static void SetOnValueChanged(this Slider input, UnityEngine.Events.UnityAction<float> onChange)
        {
            input.onValueChanged.RemoveAllListeners();
            if (onChange != null)
            {
                input.onValueChanged.AddListener(onChange);
            }
        }
        
        public static void SetOnValueChanged(this TMPro.TMP_InputField input, UnityEngine.Events.UnityAction<string> onChange)
        {
            input.onValueChanged.RemoveAllListeners();
            if (onChange != null)
            {
                input.onValueChanged.AddListener(onChange);
            }
        }
        
        /// <summary>
        /// Returns as soon as one element is seen, so long or lazy sequences are not enumerated in
        /// full.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> container)
        {
            foreach (var val in container)
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// True when no element matches pred, including for an empty sequence.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> container, System.Func<T, bool> pred)
        {
            foreach (var val in container)
            {
                if (pred(val))
                {
                    return false;
                }
            }
            
            return true;
        }
        
        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> container)
        {
            if (container == null)
            {
                return EmptyEnumerables<T>.EmptyEnumerable;
            }
            
            return container;
        }
        
        /// <summary>
        /// Stops at the second element; an empty sequence gives false.
        /// </summary>
        public static bool IsSingle<T>(this IEnumerable<T> container)
        {

            bool hasOne = false;
            foreach (var val in container)
            {
                if (hasOne)
                {
                    return false;
                }

                hasOne = true;
            }
            
            return hasOne;
        }

        /// <summary>
        /// Compares as sets, so duplicates are ignored: [1, 1, 2] equals [2, 1].
        /// </summary>
        public static bool EqualsUnordered<T>(this IEnumerable<T> container, IEnumerable<T> other)
        {
            var containerSet = new HashSet<T>(container);
            var otherSet = new HashSet<T>(other);

            foreach (var elem in containerSet)
            {
                if (!otherSet.Contains(elem)) return false;
            }

            foreach (var elem in otherSet)
            {
                if (!containerSet.Contains(elem)) return false;
            }

            return true;
        }
        
        /// <summary>
        /// Overlapping matches count, because each search restarts one character after the last
        /// match: "aa" in "aaa" is found at 0 and at 1, giving 2.
        /// </summary>
        public static int CountOccurences(this string str, string search)
        {
            int count = 0;
            int lastOccurence = 0;


            do
            {
                // IndexOf returns -1 when nothing more is found, so adding 1 makes that 0 and ends
                // the loop.
                lastOccurence = str.IndexOf(search, lastOccurence)+1;
                if (lastOccurence > 0)
                {
                    count++;
                }
                else
                {
                    return count;
                }
            } while (true);
        }

        /// <summary>
        /// Runs from the last child down to the first; Object.Destroy takes effect only at the end
        /// of the frame, so childCount does not change during the loop.
        /// </summary>
        public static void DestroyChildren(this Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(t.GetChild(i).gameObject);
            }
        }
        
        /// <summary>
        /// Later pairs with a key already seen overwrite the earlier value instead of throwing.
        /// </summary>
        public static Dictionary<K, T> ToDictionary<K, T>( this IEnumerable<KeyValuePair<K, T>> list)
        {
            var ret = new Dictionary<K, T>();
            foreach (var kv in list)
            {
                ret[kv.Key] = kv.Value;
            }

            return ret;
        }
        
        /// <summary>
        /// Depth-first: each child is tested before its own subtree is searched, so the first match
        /// in that order wins; parent itself is never tested.
        /// </summary>
        public static GameObject FindChildByName(this GameObject parent, string name)
        {
            foreach(Transform child in parent.transform)
            {
                if (child.name == name)
                {
                    return child.gameObject;
                }
                GameObject go = FindChildByName(child.gameObject, name);
                if (go != null)
                    return go;
            }
            return null;
        }

        public static bool ContainsAny<T>(this HashSet<T> hash, IEnumerable<T> other)
        {
            foreach (var elem in other)
            {
                if (hash.Contains(elem)) return true;
            }

            return false;
        }
        
        /// <summary>
        /// mutual holds the first element of other found in hash, or default when none is.
        /// </summary>
        public static bool ContainsAny<T>(this HashSet<T> hash, IEnumerable<T> other, out T mutual)
        {
            foreach (var elem in other)
            {
                if (hash.Contains(elem))
                {
                    mutual = elem;
                    return true;
                }
            }
            
            mutual = default;
            return false;
        }

        /// <summary>
        /// Dimension 0 is x and dimension 1 is y, matching the [x, y] indexing used with
        /// GridPosition.
        /// </summary>
        public static int SizeX<T>(this T[,] a)
        {
            return a.GetLength(0);
        }

        public static int SizeY<T>(this T[,] a)
        {
            return a.GetLength(1);
        }

        /// <summary>
        /// defaultGetter runs only when the key is missing, and its result is stored.
        /// </summary>
        public static V GetOrAddFunc<K, V>(this Dictionary<K, V> dict, K key, System.Func<V> defaultGetter)
        {
            if (!dict.ContainsKey(key))
            {
                var ret = defaultGetter();
                dict[key] = ret;
                return ret;
            }

            return dict[key];
        }
        
        /// <summary>
        /// defVal itself is stored, so a reference-type default is shared with the caller.
        /// </summary>
        public static V GetOrAdd<K, V>(this Dictionary<K, V> dict, K key, V defVal)
        {
            if (!dict.ContainsKey(key))
            {
                dict[key] = defVal;
                return defVal;
            }

            return dict[key];
        }
        
        public static V GetOrAddNew<K, V>(this Dictionary<K, V> dict, K key) where V: new()
        {
            if (!dict.ContainsKey(key))
            {
                var ret = new V();
                dict[key] = ret;
                return ret;
            }

            return dict[key];
        }
        
        /// <summary>
        /// Unlike the GetOrAdd methods, these lookups never insert the key.
        /// </summary>
        public static V GetOrDefault<K, V>(this Dictionary<K, V> dict, K key)
        {
            if (!dict.ContainsKey(key))
            {
                return default;
            }

            return dict[key];
        }
        
        public static V GetOrDefault<K, V>(this Dictionary<K, V> dict, K key, V defVal)
        {
            if (!dict.ContainsKey(key))
            {
                return defVal;
            }

            return dict[key];
        }
        
        public static V GetOrDefaultFunc<K, V>(this Dictionary<K, V> dict, K key, System.Func<V> defGetter)
        {
            if (!dict.ContainsKey(key))
            {
                return defGetter();
            }

            return dict[key];
        }
        
        /// <summary>
        /// Creates the dictionary when it is null and returns it, so callers must assign the result
        /// back.
        /// </summary>
        public static Dictionary<K ,V> InstantiateAndSet<K, V>(this Dictionary<K, V> dict, K key, V val)
        {
            if (dict == null) dict = new Dictionary<K, V>();
            
            dict[key] = val;
            return dict;
        }

        public static void RemoveAll<K, T>(this Dictionary<K, T> dict, IEnumerable<K> vals)
        {
            foreach (var el in vals)
            {
                dict.Remove(el);
            }
        }
        
        /// <summary>
        /// A list snapshot lets callers change the source while iterating the copy.
        /// </summary>
        public static IEnumerable<T> GetCopy<T>(this IEnumerable<T> en)
        {
            return new List<T>(en);
        }

        public static bool HasAnyTag(this IHasTags obj, IEnumerable<string> tags)
        {
            // Where is lazy and IsEmpty stops at the first match, so HasTag is not called after a
            // tag is found.
            return !tags.Where(obj.HasTag).IsEmpty();
        }

        public static void Iterate<T>(this IEnumerable<T> en, System.Action<T> action)
        {
            if (en == null)
            {
                return;
            }
            
            foreach (var elem in en)
            {
                action(elem);
            }
        }
        
        /// <summary>
        /// Returns null when either array is null; vals must be at least as long as keys, and a
        /// repeated key keeps its last value.
        /// </summary>
        public static Dictionary<K, V> ArraysToDict<K, V>(this K[] keys, V[] vals)
        {
            if (keys == null || vals == null) return null;
            
            var ret = new Dictionary<K, V>(keys.Length);
            for (int i = 0; i < keys.Length; i++)
            {
                ret[keys[i]] = vals[i];
            }

            return ret;
        }
        
        /// <summary>
        /// Both arrays follow the dictionary's enumeration order, so keys[i] and vals[i] belong to
        /// the same entry.
        /// </summary>
        public static void ToArrays<K, V>(this Dictionary<K, V> dict, out K[] keys, out V[] vals)
		{
			if (dict == null)
			{
				keys = null;
				vals = null;
			    return;
			}
			keys = new K[dict.Count];
			vals = new V[dict.Count];
			var i = 0;
			foreach (var kv in dict)
			{
				keys[i] = kv.Key;
				vals[i] = kv.Value;
				i++;
			}
		}
        
        public static IEnumerable<T> CombineSublists<T>(this IEnumerable<IEnumerable<T>> source)
        {
            // Aggregate without a seed throws on an empty sequence, hence the early empty array.
            if (source.IsEmpty())
            {
                return new T[0];
            }
            // Builds nested lazy Concat calls, so the sublists are read only when the result is
            // enumerated.
            return source.Aggregate((x, y) => x.Concat(y));
        }

        /// <summary>
        /// Only the x component is tested for NaN.
        /// </summary>
        public static bool IsNan(this Vector2 v)
        {
            return float.IsNaN(v.x);
        }
        
        public static bool IsNan(this Vector3 v)
        {
            return float.IsNaN(v.x);
        }
        
        /// <summary>
        /// Each component is shifted by 360 at most once: -30 becomes 330.
        /// </summary>
        public static Vector3 MakePositiveEuler(this Vector3 euler)
         {
             if (euler.x < 0)
                 euler.x += 360;
             if (euler.y < 0)
                 euler.y += 360;
             if (euler.z < 0)
                 euler.z += 360;
             return euler;
         }

        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> container)
        {
            return new HashSet<T>(container);
        }
        
        /// <summary>
        /// Fisher-Yates shuffle: position i swaps with a random index from i to the end; with three
        /// items, i = 0 picks from 0 to 2 and i = 1 from 1 to 2.
        /// </summary>
        public static void RandomizeOrder<T>(this List<T> list)
        {
            for (int i = 0; i < list.Count - 1; i++)
            {
                // Unity's integer Random.Range excludes the upper bound, so the index stays within
                // the list.
                var optionIndex = Random.Range(i, list.Count);
                var tmp = list[optionIndex];
                list[optionIndex] = list[i];
                list[i] = tmp;
            }
        }

        /// <summary>
        /// Returns the CanvasGroup used, found or added, so the caller can pass it back as
        /// cachedCanvas and skip the lookup next time.
        /// </summary>
        public static CanvasGroup SetCanvasInteractive(this GameObject obj, bool interactive, CanvasGroup cachedCanvas = null)
        {
            if (obj == null)
            {
                Infrastructure.Utils.LogException("SetCanvasInteractive with null object");
                return null;
            }
            
            if (cachedCanvas == null)
            {
                cachedCanvas = obj.GetComponent<CanvasGroup>();
                if (cachedCanvas == null)
                {
                    cachedCanvas = obj.AddComponent<CanvasGroup>();
                }
            }

            cachedCanvas.interactable = interactive;
            cachedCanvas.blocksRaycasts = interactive;
            return cachedCanvas;
        }

        public static CanvasGroup SetAlpha(this GameObject obj, float alpha, CanvasGroup cachedCanvas = null)
        {
            if (obj == null)
            {
                Infrastructure.Utils.LogException("SetAlpha with null object");
                return null;
            }
            
            if (cachedCanvas == null)
            {
                cachedCanvas = obj.GetComponent<CanvasGroup>();
                if (cachedCanvas == null)
                {
                    // An object without a CanvasGroup set to alpha 1 gets no new component, and
                    // null is returned.
                    if (alpha == 1f) return null;
                    cachedCanvas = obj.AddComponent<CanvasGroup>();
                }
            }

            cachedCanvas.alpha = alpha;
            return cachedCanvas;
        }
        
        /// <summary>
        /// Returns true only when removing the value empties the set and the key is deleted.
        /// </summary>
        public static bool RemoveAndDeleteIfLast<TD, THS>(this Dictionary<TD, HashSet<THS>> dict, TD dictKey, THS hashSetVal)
        {
            if (!dict.ContainsKey(dictKey)) return false;
            var hashSet = dict[dictKey];
            hashSet.Remove(hashSetVal);
            if (hashSet.Count == 0)
            {
                dict.Remove(dictKey);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// The key is deleted when the result reaches zero or below: 5 reduced by 3 stores 2 and
        /// returns false, while 5 reduced by 7 removes the key and returns true.
        /// </summary>
        public static bool ReduceAndDeleteIfZero<K>(this Dictionary<K, int> dict, K key, int val)
        {
            if (!dict.ContainsKey(key)) return false;
            var newVal = dict[key] - val;
            if (newVal <= 0)
            {
                dict.Remove(key);
                return true;
            }
            
            dict[key] = newVal;
            return false;
        }
        
        /// <summary>
        /// Missing keys start at 0, so the first call stores val and returns it.
        /// </summary>
        public static int AddToKey<K>(this Dictionary<K, int> dict, K key, int val)
        {
            if (!dict.ContainsKey(key))
            {
                dict[key] = 0;
            }

            var newVal = dict[key] + val;
            dict[key] = newVal;
            return newVal;
        }
        
        public static bool RemoveInnerAndDeleteIfEmpty<TKey, TInnerKey, TValue>(this Dictionary<TKey, Dictionary<TInnerKey, TValue>> dict, TKey dictKey, TInnerKey innerKey)
        {
            if (!dict.ContainsKey(dictKey)) return false;
            var innerDict = dict[dictKey];
            innerDict.Remove(innerKey);
            if (innerDict.Count == 0)
            {
                dict.Remove(dictKey);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Same as the overload above but for any collection type; true only when the key was
        /// deleted because the collection became empty.
        /// </summary>
        public static bool RemoveInnerAndDeleteIfEmpty<TKey, TCollection, TValue>(this Dictionary<TKey, TCollection> dict, TKey dictKey, TValue value)
            where TCollection : ICollection<TValue>
        {
            if (!dict.ContainsKey(dictKey)) return false;
            var collection = dict[dictKey];
            collection.Remove(value);
            if (collection.Count == 0)
            {
                dict.Remove(dictKey);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Uses the default equality comparer, returning the zero-based position of the first match
        /// or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> en, T val)
        {
            int count = 0;
            foreach (var elem in en)
            {
                if (EqualityComparer<T>.Default.Equals(elem, val))
                {
                    return count;
                }

                count++;
            }
            return -1;
        }
        
        /// <summary>
        /// Interpolates from minFrom toward minTo by the fraction that GetInBetweenValue returns.
        /// matchingKey is not used.
        /// </summary>
        public static float GetInbetweenFloat(this Infrastructure.RangeDefintions<float> rd, float val)
        {
            float inbetween;
            float minFrom;
            float minTo;
            float matchingKey;
            rd.GetInBetweenValue(val, out inbetween, out minFrom, out minTo, out matchingKey);
            // Unclamped linear mix: inbetween 0.25 between 10 and 20 gives 12.5.
            return minFrom + inbetween * (minTo - minFrom);
        }
        
        /// <summary>
        /// Mathf.Lerp clamps inbetween to 0..1, unlike the float versions, and min and max are
        /// mixed separately.
        /// </summary>
        public static RangeValue GetInbetweenRange(this Infrastructure.RangeDefintions<RangeValue> rd, float val)
        {
            float inbetween;
            RangeValue minFrom;
            RangeValue minTo;
            float matchingKey;
            rd.GetInBetweenValue(val, out inbetween, out minFrom, out minTo, out matchingKey);
            return new RangeValue(
                Mathf.Lerp(minFrom.min, minTo.min, inbetween),
                Mathf.Lerp(minFrom.max, minTo.max, inbetween)
                );
        }
        
        public static float GetInbetweenFloat(this Infrastructure.RangeDefintions<int> rd, float val)
        {
            float inbetween;
            int minFrom;
            int minTo;
            float matchingKey;
            rd.GetInBetweenValue(val, out inbetween, out minFrom, out minTo, out matchingKey);
            // The result is a float even for int ranges: inbetween 0.5 between 1 and 4 gives 2.5.
            return minFrom + inbetween * (minTo - minFrom);
        }

        public static GridPosition GetSize<T>(this T[,] array)
        {
            return new GridPosition(array.SizeX(), array.SizeY());
        }
        
        /// <summary>
        /// string.Join calls ToString on each element, writing null elements as empty text.
        /// </summary>
        public static string JoinString<T>(this IEnumerable<T> en, string separator)
        {
            return string.Join(separator, en);
        }
    }
}
