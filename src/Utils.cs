/*
 * Static helpers for game and UI code: weighted and uniform random picks, tolerant float
 * comparison and rounding, transform and UI construction, reflection-based instantiation,
 * culture-invariant parsing, and sprite lookups passed through to SpriteManager. Most random picks
 * draw from Unity's global Random state. GetMultiNonRecurringRandom instead draws from
 * RandomGenerator, and SetRandomSeed reseeds both sources from one seed, so runs can be repeated.
 * The multi-pick helpers that work from a chances dictionary each call the dictionary form of
 * GetRandomByChances once per draw. Delayed commands run as coroutines hosted on the
 * CoroutineRunner singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Infrastructure
{
    public static class Utils
    {
        public static Action pauseFromCode;
        /// <summary>
        /// Insets for CreateShortcutText's short overload: the text's left edge sits 3 units inside
        /// the parent's left edge, and its right edge 1 unit inside the parent's right edge.
        /// </summary>
        public static readonly Vector2 defaultShortcutOffsetMin = new Vector2(3f, 0f);

        public static readonly Vector2 defaultShortcutOffsetMax = new Vector2(-1f, 0f);

        /// <summary>
        /// Offsets from the cursor used by SetHoverPosition: 10 right (or 10 left when flipped) and
        /// 10 down.
        /// </summary>
        private const float defaultHoverX = 10f;
        private const float defaultHoverY = -10f;
        private const float invertHoverX = -10f;
        /// <summary>
        /// Lowest screen y that SetHoverPosition lets the hover rect's bottom edge reach.
        /// </summary>
        private const float minY = 20;
        
        /// <summary>
        /// Copies the arguments into a new list and sorts it ascending by CompareTo. List.Sort is
        /// unstable, so equal elements may come back in any order.
        /// </summary>
        public static List<T> Sort<T>(params T[] members) where T : IComparable<T>
        {
            var result = new List<T>(members);
            result.Sort((T x, T y) => x.CompareTo(y));
            return result;
        }

        public static T GetRandomElement<T>(this List<T> list, T defaultValue = default(T))
        {
            if (list.Count == 0) return defaultValue;
            // Random.Range with int arguments excludes the upper bound, so the index stays within
            // 0..Count-1.
            return list[Random.Range(0, list.Count)];
        }
        
        public static T GetRandomElement<T>(this HashSet<T> set, T defaultValue = default(T))
        {
            if (set.Count == 0) return defaultValue;
            // A HashSet has no indexer, so the loop walks the set's enumeration order up to the
            // drawn position.
            int index = Random.Range(0, set.Count);
            int i = 0;
            foreach (var element in set)
            {
                if (i == index) return element;
                i++;
            }
            return set.First();
        }
        
        public static T GetRandomElement<T>(this T[] array)
        {
            if (array.Length == 0) return default(T);
            return array[Random.Range(0, array.Length)];
        }
        
        /// <summary>
        /// Draws up to amount distinct keys by weight. After each pick, the key and any keys
        /// returned by getRestrictions for it are removed from a private copy, so the caller's
        /// dictionary is left unchanged. Drawing stops early when the copy empties.
        /// </summary>
        public static List<T> GetMultiNonRecurringByChances<T>(Dictionary<T, float> chances, int amount, Func<T, IEnumerable<T>> getRestrictions = null)
        {
            // Shortcut: with no restrictions and no more keys than requested, every key is
            // returned in dictionary order, zero-weight keys included, and no randomness is used.
            if (chances.Count <= amount && getRestrictions == null)
            {
                return chances.Keys.ToList();
            }
            var chancesCopy = new Dictionary<T, float>(chances);
            var results = new List<T>();
            
            for (int i = 0; i < amount; i++)
            {
                if (chancesCopy.Count == 0) break;
                var result = GetRandomByChances(chancesCopy);
                results.Add(result);
                chancesCopy.Remove(result);
                if (getRestrictions != null)
                {
                    var restrictions = getRestrictions(result);
                    if (restrictions != null)
                    {
                        foreach (var restriction in restrictions)
                        {
                            chancesCopy.Remove(restriction);
                        }
                    }
                }
            }
            return results;
        }
        
        /// <summary>
        /// Each draw is independent and uses the same weights, so a key can appear many times. If
        /// no weight is positive, every entry is default(T).
        /// </summary>
        public static List<T> GetMultiByChancesRecurring<T>(Dictionary<T, float> chances, int amount)
        {
            var results = new List<T>();
            for (int i = 0; i < amount; i++)
            {
                var result = GetRandomByChances(chances);
                results.Add(result);
            }
            return results;
        }
        
        /// <summary>
        /// Picks distinct elements uniformly by removing each drawn index from a working copy. If
        /// there are no more options than requested, the copy comes back whole, in the original
        /// order. Otherwise results are in draw order.
        /// </summary>
        public static List<T> GetMultiNonRecurringRandom<T>(IEnumerable<T> options, int amount)
        {
            var opts = new List<T>(options);
            if (opts.Count <= amount) return opts;
            var results = new List<T>();
            
            for (int i = 0; i < amount; i++)
            {
                var index = RandomGenerator.StaticInt(0, opts.Count);
                
                var result = opts[index];
                results.Add(result);
                opts.RemoveAt(index);
            }
            return results;
        }
                
        /// <summary>
        /// Picks uniformly among the options that occur least often in existing. Example: options
        /// {A,B,C} with existing [A,A,B]: C is absent, so the minimum is 0 and only C can be
        /// picked. With existing [A,B,C,A] the minimum is 1, so B or C is picked. Options is
        /// enumerated several times, so it should be a stable collection.
        /// </summary>
        public static T GetNonRecurringRandom<T>(IEnumerable<T> options, IEnumerable<T> existing)
        {
            if (options.Count() == 0) return default;
            var existCount = new Dictionary<T, int>();

            foreach (var exist in existing)
            {
                if (!existCount.ContainsKey(exist)) existCount[exist] = 0;
                existCount[exist] += 1;
            }

            int minExist = int.MaxValue;
            foreach (var option in options)
            {
                if (!existCount.ContainsKey(option))
                {
                    // An option missing from existing counts as zero uses. Later Min calls cannot
                    // raise the minimum back above 0.
                    minExist = 0;
                }
                else
                {
                    minExist = Mathf.Min(minExist, existCount[option]);
                }
            }
            var filtered = new List<T>(options.Where(x => !existCount.ContainsKey(x) || existCount[x] <= minExist));
            return filtered[Random.Range(0, filtered.Count)];
        }

        /// <summary>
        /// Runs command after WaitForEndOfFrame, on the CoroutineRunner singleton. The returned
        /// Coroutine can be passed to StopCoroutine on that runner to cancel the command before it
        /// runs.
        /// </summary>
        public static Coroutine RunNextFrame(Action command)
        {
            return CoroutineRunner.Instance.StartCoroutine(MakeNextFrameCoroutine(command));
        }

        static IEnumerator MakeNextFrameCoroutine(Action command)
        {
            // Yield execution of this coroutine/IEnumerator object until the end of the frame.
            yield return new WaitForEndOfFrame();
            command();
        }
        
        public static void DebugTime(string str, params object[] rest)
        {
            // Prefixes the real time since startup and the frame count, and tints the message with
            // rich-text color. str then acts as the format string, so braces in it are
            // placeholders filled from rest.
            str = $"[{Time.realtimeSinceStartup} - {Time.frameCount}] <color=#6666ff>{str}</color>";
            Debug.LogFormat(str, rest);
        }

        public static void DebugUiUnderMouse()
        {
            if (EventSystem.current == null) return;
            
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };
 
            List<RaycastResult> results = new List<RaycastResult>();
            // Casts a UI ray at the current mouse position against every raycaster. The hits come
            // back in the order EventSystem sorts them, front-most first.
            EventSystem.current.RaycastAll(pointerEventData, results);
            var sb = new MyStringBuilder();
            sb.AddTextNextLine("Mouse raycast hits:");
            foreach (var hit in results)
            {
                sb.AddTextNextLine(hit.gameObject.name);
            }
            Debug.Log(sb.ToString());
        }

        public static bool Vectors2Equal(Vector2 a, Vector2 b)
        {
            // A squared distance under 0.001 means the points are closer than about 0.0316 units.
            return (a - b).sqrMagnitude < 0.001f;
        }

        public static bool Vectors3Equal(Vector3 a, Vector3 b)
        {
            return (a - b).sqrMagnitude < 0.001f;
        }

        /// <summary>
        /// Gives the heading of v around the y axis in degrees, 0..360, measured from +z.
        /// Vector3.Angle only returns 0..180, so vectors with negative x are mirrored. Example:
        /// (1,0,0) gives 90, and (-1,0,0) gives 360 - 90 = 270.
        /// </summary>
        public static float AngleFromVector(Vector3 v)
        {
            var angle = Vector3.Angle(Vector3.forward, v);
            if (v.x < 0) angle = 360 - angle; // adjust the angle for the full 360 degrees
            return angle;
        }
        
        /// <summary>
        /// Tests every direct child before descending, then recurses depth-first child by child. A
        /// direct child therefore beats any deeper match, but a deep match under an earlier child
        /// beats a grandchild under a later one. The parent itself is never tested, and the result
        /// is null when nothing matches.
        /// </summary>
        public static Transform FindInChildren(Transform parent, Func<Transform, bool> doesMatch)
        {
            foreach (Transform child in parent)
            {
                if (doesMatch(child)) return child;
            }
            
            foreach (Transform child in parent)
            {
                var cand = FindInChildren(child, doesMatch);
                if (cand != null) return cand;
            }

            return null;
        }
        
        public static Transform FindChildWithName(Transform parent, string childName)
        {
            return FindInChildren(parent, child => child.name == childName);
        }

        public static bool FloatEqual(float a, float b, float epsilon = 0.0001f)
        {
            return Mathf.Abs(a - b) < epsilon;
        }
        
        // Returns whether a >= b with epsilon, that is a >= b - epsilon
        public static bool FloatGreaterOrEqual(float a, float b, float epsilon = 0.0001f)
        {
            return a >= b - epsilon;
        }
        
        // Returns whether a > b with epsilon, that is a > b + epsilon
        public static bool FloatGreater(float a, float b, float epsilon = 0.0001f)
        {
            return a > b + epsilon;
        }

        /// <summary>
        /// Places a hover rect at the mouse with its top-left corner at the pivot, in two passes.
        /// The first pass only measures where the rect would land. The second flips it to hang left
        /// of the cursor when its bottom-right corner would pass 90% of the viewport width, and
        /// raises it when its bottom would fall below minY.
        /// </summary>
        public static void SetHoverPosition(RectTransform rect)
        {
            rect.position = Input.mousePosition;
            rect.pivot = new Vector2(Mathf.RoundToInt(0f), Mathf.RoundToInt(1f));
            rect.localPosition += new Vector3(defaultHoverX, defaultHoverY, 0);
            var corners = new Vector3[4];
            // GetWorldCorners fills the corners in the order bottom-left, top-left, top-right,
            // bottom-right. That makes corners[3] the bottom-right corner and
            // corners[2]-corners[3] the rect's height.
            rect.GetWorldCorners(corners);
            var screenPos = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
            var uvPos = Camera.main.ScreenToViewportPoint(screenPos);
            var toRight = uvPos.x > 0.9f;
            // How far the bottom edge sits below minY on screen. Example: a bottom at screen y 5
            // gives 15, and with a height of 100 that becomes a pivot y of 1 - 0.15 = 0.85, which
            // lifts the rect by 15% of its height.
            var minHeight = Mathf.Max(0, minY - screenPos.y);
            var size = corners[2].y - corners[3].y;
            // A zero height would make the fraction divide by zero, so the first-pass placement is
            // kept.
            if (size == 0f) return;
            var minHeightFrac = minHeight / size;

            rect.position = Input.mousePosition;
            rect.pivot = new Vector2(toRight ? 1 : 0, 1 - minHeightFrac);
            rect.localPosition += new Vector3( toRight ? invertHoverX : defaultHoverX, defaultHoverY, 0);
        }

        public static void SetLayerRecursive(Transform transform, int layer)
        {
            transform.gameObject.layer = layer;
            foreach (Transform child in transform)
            {
                SetLayerRecursive(child, layer);
            }
        }
        
        /// <summary>
        /// Instantiate creates the copy without a parent. SetParent then keeps its world transform,
        /// so only the scale is reset, to one, and the position stays where the instance was
        /// spawned.
        /// </summary>
        public static T AddSlab<T>(Transform parent, T prefab) where T : Component
        {
            var instance = GameObject.Instantiate(prefab);
            instance.transform.SetParent(parent);
            instance.transform.localScale = Vector3.one;
            return instance;
        }
        
        /// <summary>
        /// Writes, into each key of curve, the t-blend of the value and both tangents of the keys
        /// at the same index in curve1 and curve2. Each key's time stays as it was in curve. curve1
        /// and curve2 need at least as many keys as curve.
        /// </summary>
        public static void LerpCurves(float t, AnimationCurve curve, AnimationCurve curve1, AnimationCurve curve2)
        {
            for (int i = 0; i < curve.keys.Length; i++)
            {
                var value = Mathf.Lerp(curve1[i].value, curve2[i].value, t);
                var inTangent = Mathf.Lerp(curve1[i].inTangent, curve2[i].inTangent, t);
                var outTangent = Mathf.Lerp(curve1[i].outTangent, curve2[i].outTangent, t);
                var key = new Keyframe(curve[i].time, value, inTangent, outTangent);
                curve.MoveKey(i, key);
            }
        }

        /// <summary>
        /// Blends through quaternions, so the shortest rotation is taken. Example: yaw 350 to yaw
        /// 10 at t=0.5 gives 0, not 180. The result comes from eulerAngles, so its components lie
        /// in 0..360.
        /// </summary>
        public static Vector3 LerpEuler(Vector3 a, Vector3 b, float t)
        {
            var q1 = Quaternion.Euler(a);
            var q2 = Quaternion.Euler(b);
            var q = Quaternion.Lerp(q1, q2, t);
            return q.eulerAngles;
        }
        
        /// <summary>
        /// Roulette-wheel pick: it sums the weights, scales Random.value by the sum, then subtracts
        /// weights in order until the remainder reaches zero. Example: A=1, B=3 gives a sum of 4,
        /// and Random.value 0.5 gives 2; after A the remainder is 1, after B it is -2, so B is
        /// returned. chanceFunc runs twice per option.
        /// </summary>
        public static T GetRandomByChances<T>(IEnumerable<T> options, Func<T, float> chanceFunc)
        {
            var sum = 0f;
            foreach (var option in options)
            {
                sum += chanceFunc(option);
            }
            if (sum == 0f)
            {
                Debug.Log("No chances. Options count: " + options.Count());
                return default(T);
            }
            
            var rand = Random.value * sum;
            foreach (var option in options)
            {
                var chance = chanceFunc(option);
                // Zero-weight options are skipped so that a draw of exactly 0 cannot land on them.
                if (chance == 0) continue;
                rand -= chance;
                if (rand <= 0f) return option;
            }
            return default(T);
        }
        
        /// <summary>
        /// Same roulette pick as above, except keys with a weight of zero or less are left out of
        /// both the sum and the walk, so they can never be chosen. The result is default(T) when no
        /// weight is positive.
        /// </summary>
        public static T GetRandomByChances<T>(Dictionary<T, float> chances)
        {
            var sum = 0f;
            foreach (var chance in chances.Values)
            {
                if (chance <= 0f) continue;
                sum += chance;
            }

            if (sum == 0f) return default(T);
            
            var rand = Random.value * sum;
            foreach (var kvp in chances)
            {
                if (kvp.Value <= 0f) continue;
                rand -= kvp.Value;
                if (rand <= 0f) return kvp.Key;
            }
            return default(T);
        }

        public static long Min(long a, long b) => a > b ? b : a;
        public static long Max(long a, long b) => a > b ? a : b;

        /// <summary>
        /// Builds on Round. Convert.ToInt64 rounds to nearest, with ties going to even, so one
        /// correction step lands on the true ceiling. Example: 2.5 rounds to 2, and 2.5 - 2 &gt; 0
        /// gives 3. For 2.7, rounding already gives 3 and nothing is added.
        /// </summary>
        public static long Ceil(float x)
        {
            long result = Round(x);
            if (x - result > 0) result += 1;
            return result;
        }

        /// <summary>
        /// Mirrors Ceil: -2.5 rounds to -2, and -2.5 - (-2) &lt; 0 gives -3.
        /// </summary>
        public static long Floor(float x)
        {
            long result = Round(x);
            if (x - result < 0) result -= 1;
            return result;
        }

        public static long Round(float x)
        {
            return Convert.ToInt64(x);
        }

        /// <summary>
        /// Rounds so that the average matches f. Example: 2.3 gives 3 with probability 0.3 and 2
        /// otherwise. Fractions within 0.01 of a whole number snap to it without drawing.
        /// </summary>
        public static int RoundToRandomInt(float f)
        {
            var i = Mathf.FloorToInt(f);
            var r = f - Mathf.Floor(f);
            if (r <= 0.01)
            {
                return i;
            }

            if (r >= 0.99)
            {
                return i + 1;
            }
            
            return i + (Random.value <= r ? 1 : 0);
        }
        
        /// <summary>
        /// A null dictionary gives null rather than an empty string. Otherwise the result has one
        /// "key: value" line per entry.
        /// </summary>
        public static string DictionaryToString<K, T>(Dictionary<K, T> dict)
        {
            if (dict == null) return null;
            var sb = new MyStringBuilder();
            foreach (var kvp in dict)
            {
                sb.AddTextNextLine($"{kvp.Key}: {kvp.Value}");
            }
            return sb.ToString();
        }

        public static void DebugDictionary<K, T>(IEnumerable<KeyValuePair<K, T>> dict)
        {
            foreach (var kvp in dict)
            {
                Debug.LogFormat("{0}: {1}", kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// A missing key fails only when more than zero is needed, so zero or negative needs pass
        /// for absent keys. A present key fails when its amount is below the need.
        /// </summary>
        public static bool CheckHasEnough<T>(Dictionary<T, int> have, Dictionary<T, int> need)
        {
            foreach (var kvp in need)
            {
                if (kvp.Value > 0 && !have.ContainsKey(kvp.Key)) return false;
                if (have.TryGetValue(kvp.Key, out var amount) && amount < kvp.Value) return false;
            }
            return true;
        }

        /// <summary>
        /// The argument order here is (need, have), the reverse of CheckHasEnough. have is only
        /// changed once the whole check passes, so a failed call leaves it untouched.
        /// </summary>
        public static bool RemoveCostsDict<T>(Dictionary<T, int> need, Dictionary<T, int> have)
        {
            if (!CheckHasEnough(have, need)) return false;
            foreach (var kvp in need)
            {
                // Zero entries are skipped. A negative need adds to have, also for a key it lacks.
                if (kvp.Value == 0) continue;
                have[kvp.Key] = have.GetOrDefault(kvp.Key) - kvp.Value;
            }
            return true;
        }

        /// <summary>
        /// Example: start 3, amount 4 gives [3,4,5,6]. A negative amount makes the array allocation
        /// throw.
        /// </summary>
        public static int[] MakeCountingEnum(int start, int amount)
        {
            var result = new int[amount];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = i + start;
            }

            return result;
        }

        /// <summary>
        /// SetParent keeps the world transform, so position, rotation and scale are set afterwards
        /// in local space: centred on the parent, with the prefab's own local rotation and scale.
        /// </summary>
        public static GameObject InstantiateChild(GameObject prefab, Transform parent)
        {
            var obj = UnityEngine.Object.Instantiate(prefab);
            obj.transform.SetParent(parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localEulerAngles = prefab.transform.localEulerAngles;
            obj.transform.localScale = prefab.transform.localScale;
            return obj;
        }
        
        public static T InstantiateChild<T>(T prefab, Transform parent) where T : Component
        {
            var obj = UnityEngine.Object.Instantiate(prefab);
            obj.transform.SetParent(parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localEulerAngles = prefab.transform.localEulerAngles;
            obj.transform.localScale = prefab.transform.localScale;
            return obj;
        }
                
        /// <summary>
        /// Both objects must carry a RectTransform. If either lacks one, the error is logged and
        /// nothing is copied.
        /// </summary>
        public static void SetRectTransformToPrefab(GameObject obj, GameObject prefab)
        {
            var instanceRect = obj.transform as RectTransform;
            var prefabRect = prefab.transform as RectTransform;
            if (instanceRect == null || prefabRect == null)
            {
                LogException($"SetRectTransformToPrefab - couldn't find RectTransform.\ninstanceRect: {obj?.name}/{instanceRect != null}\nprefabRect: {prefab?.name}/{prefabRect != null}");
                return;
            }
            SetRectTransformToPrefab(instanceRect, prefabRect);
        }

        /// <summary>
        /// Copies the prefab's anchors and layout offsets onto the instance. Offsets, sizeDelta and
        /// anchoredPosition are derived from one another, so each later assignment restates the
        /// same layout. Scale is forced to one rather than copied.
        /// </summary>
        public static void SetRectTransformToPrefab(RectTransform instanceRect, RectTransform prefabRect)
        {
            instanceRect.anchorMin = prefabRect.anchorMin;
            instanceRect.anchorMax = prefabRect.anchorMax;
            instanceRect.offsetMin = prefabRect.offsetMin;
            instanceRect.offsetMax = prefabRect.offsetMax;
            instanceRect.sizeDelta = prefabRect.sizeDelta;
            instanceRect.anchoredPosition = prefabRect.anchoredPosition;
            instanceRect.localScale = Vector3.one;
        }

        /// <summary>
        /// Maps a direction index to a neighbouring cell: 0 gives (0,+1), 1 gives (+1,0), 2 gives
        /// (0,-1) and 3 gives (-1,0). For example, index 3 gives x = 1*(2-3) = -1 and y = 0*(1-3) =
        /// 0.
        /// </summary>
        public static GridPosition GetPositionFromDirectionIndex(GridPosition source, int index)
        {
            var x = index % 2 * (2 - index);
            var y = (index+1) % 2 * (1 - index);
            return new GridPosition(source.x + x, source.y + y);
        }

        public static int GetConnectedDirectionFromPositions(GridPosition source, GridPosition dest)
        {
            return MapSearcher.GridPositionToDirection(dest - source);
        }
        
        /// <summary>
        /// Quadratic ease-in-out from startValue to startValue+change over duration. Example:
        /// change 10, duration 1. At time 0.25 the scaled time is 0.5, giving 5*0.25 = 1.25. At
        /// time 0.5 the scaled time is 1, which takes the second branch: -5*(0*(0-2)-1) = 5, the
        /// halfway value.
        /// </summary>
        public static float GetEaseValue(float time, float startValue, float change, float duration)
        {
            time /= duration / 2;
            if (time < 1) return change / 2 * time * time + startValue;
            time--;
            return -change / 2 * (time * (time - 2) - 1) + startValue;
        }

        public static T InstantiateByClass<T>(string objType, Type nsType, object[] constructorParams, Func<T> defaultGetter = null, Func<T> errorGetter = null)
        {
            var ns = nsType.Namespace;
            var assembly = nsType.Assembly.FullName;
            return InstantiateByClass<T>(objType, ns, assembly, constructorParams, defaultGetter, errorGetter);
        }
        
        /// <summary>
        /// Builds an assembly-qualified name of the form "ns.objType, assembly" and creates the
        /// type through the constructor whose parameters match constructorParams. An empty ns adds
        /// no dot. A missing type, a throwing constructor or a failed cast to T each log the
        /// problem and return errorGetter's result, or default(T) when errorGetter is null.
        /// </summary>
        public static T InstantiateByClass<T>(string objType, string ns, string assembly, object[] constructorParams, Func<T> defaultGetter = null, Func<T> errorGetter = null)
        {
            // The literal "~~Default~~" skips reflection entirely and hands back defaultGetter's
            // result.
            if (objType == "~~Default~~") return defaultGetter();
            try
            {
                if (!String.IsNullOrEmpty(ns))
                {
                    ns += ".";
                }
                var constructorParms = constructorParams ?? new object[]{};
                
                string fullObjType = ns+objType+", "+assembly;
                var cType = Type.GetType(fullObjType);
                if (cType == null)
                {
                    Debug.LogException(new LoggedException($"Can't find type: {fullObjType}"));
                    return errorGetter != null ? errorGetter() : default;
                }
                try
                {
                    return (T) Activator.CreateInstance(cType, constructorParms);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Debug.LogException(new LoggedException($"Constructor error for class {fullObjType} with params {constructorParams}"));
                    return errorGetter != null ? errorGetter() : default;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogErrorFormat("Error instantiating objType {0}", objType);
                return errorGetter != null ? errorGetter() : default;
            }
        }

        /// <summary>
        /// Picks a point uniformly inside the tile's rectangle, using the bottom-left and top-right
        /// corners as the x and y bounds.
        /// </summary>
        public static WorldPosition GetRandomPositionInTile(GridPosition pos)
        {
            var corners = pos.GetWorldCorners();
            var bottomLeftPos = corners[GridPosition.BottomLeftCornerIndex];
            var topRightPos = corners[GridPosition.TopRightCornerIndex];
            return new WorldPosition(Random.Range(bottomLeftPos.x, topRightPos.x), Random.Range(bottomLeftPos.y, topRightPos.y));
        }

        /// <summary>
        /// The directory and name are joined with the platform's path separator before the lookup.
        /// </summary>
        public static Texture2D GetTexture(string dir, string txName, bool allowNull = false) => GetTexture($"{dir}{Path.DirectorySeparatorChar}{txName}", allowNull);
        public static Texture2D GetTexture(string fullPath, bool allowNull = false)
        {
            return SpriteManager.Instance.GetTexture(fullPath, allowNull);
        }
        
        
        public static Sprite GetSprite(string fullPath, bool allowNull = false)
        {
            return SpriteManager.Instance.GetSprite(fullPath, allowNull);
        }
        
        public static Sprite GetSprite(string dir, string sprite, bool allowNull = false) => GetSprite($"{dir}{Path.DirectorySeparatorChar}{sprite}", allowNull);
        /// <summary>
        /// The first lookup honours the caller's allowNull. The fallback path is looked up with
        /// allowNull true, and an empty fallback path returns null without a second lookup.
        /// </summary>
        public static Sprite GetSpriteWithFallback(string fullPath, string defaultSpritePath, bool allowNull = false)
        {
            var result = GetSprite(fullPath, allowNull);
            if (result != null) return result;

            if (string.IsNullOrEmpty(defaultSpritePath)) return null;
            return GetSprite(defaultSpritePath, true);
        }

        public static Sprite GetSpriteWithFallback(string dir, string spriteName, string defaultSpriteName, string defaultDir = null, bool allowNull=false)
        {
            string fullPath = $"{dir}{Path.DirectorySeparatorChar}{spriteName}";
            // The fallback sprite is looked for in dir unless defaultDir is given. An empty
            // defaultSpriteName is passed through as it is, so no fallback is tried.
            if (defaultDir == null) defaultDir = dir;
            string defaultPath =
                string.IsNullOrEmpty(defaultSpriteName) ?
                    defaultSpriteName : $"{defaultDir}{Path.DirectorySeparatorChar}{defaultSpriteName}";
            
            return GetSpriteWithFallback(fullPath, defaultPath, allowNull);
        }

        public static void LogException(string msg, params object[] prms)
        {
            Debug.LogException(new LoggedException(msg, prms));
        }
        
        public static void StartProfiler(string name)
        {
        }

        public static void EndProfiler(string name = null)
        {
        }

        /// <summary>
        /// Walks up through the parents and returns the names from root to obj joined by dots, for
        /// example "Canvas.Panel.Button". A null obj gives an empty string.
        /// </summary>
        public static string GetFullObjectPathName(GameObject obj)
        {
            var names = new List<string>();
            while (obj != null)
            {
                names.Add(obj.name);
                obj = obj.transform.parent?.gameObject;
            }
            names.Reverse();
            return string.Join(".", names.ToArray());
        }
        
        public static T[] MakeArray<T>(params T[] p) => p;
        public static HashSet<T> MakeHashset<T>(params T[] p) => new HashSet<T>(p);
        public static List<T> MakeList<T>(params T[] p) => new List<T>(p);

        /// <summary>
        /// Scans every type in every loaded assembly and keeps the concrete classes assignable to
        /// T, including T itself when it is concrete.
        /// </summary>
        public static List<Type> GetAllSubtypes<T>() =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes()).Where(x => typeof(T).IsAssignableFrom(x) && !x.IsInterface && !x.IsAbstract)
                .ToList();

        /// <summary>
        /// The invariant culture makes "1.5" parse the same on every system locale.
        /// </summary>
        public static float ParseFloat(this string str) => float.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
        public static int ParseInt(string str) => int.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Accepts bare hex digits only, for example "ff" gives 255. A "0x" prefix makes it throw.
        /// </summary>
        public static int ParseIntHex(string str) => int.Parse(str, System.Globalization.NumberStyles.HexNumber);
        public static double ParseDouble(string str) => double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
        
        public static bool TryParseFloat(string str, out float result) => float.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
        public static bool TryParseInt(string str, out int result) => int.TryParse(str, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out result);
        public static bool TryParseDouble(string str, out double result) => double.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);

        /// <summary>
        /// LINQ Average throws when no values are passed.
        /// </summary>
        public static float Average(params float[] vals) => vals.Average();

        /// <summary>
        /// Left Control is checked when the wrapped action is invoked, not when it is built, so one
        /// wrapper can behave differently from call to call.
        /// </summary>
        public static Action GetActionIfNotControl(Action action)
        {
            return () =>
            {
                if (Input.GetKey(KeyCode.LeftControl)) return;
                action();
            };
        }

        /// <summary>
        /// The strict comparison keeps the earlier candidate on ties. Start prevMinVal high, for
        /// example at float.MaxValue, so that the first candidate is taken.
        /// </summary>
        public static void UpdateMin<T>(T candidate, float val, ref T prevMinObj, ref float prevMinVal)
        {
            if (val < prevMinVal)
            {
                prevMinObj = candidate;
                prevMinVal = val;
            }
        }

        public static Image CreateOntopImageSliced(Transform parent, Sprite onTopSprite, string objName = "OnTopImage")
        {
            var res = CreateOntopImage(parent, onTopSprite, objName);
            res.type = Image.Type.Sliced;
            return res;
        }
        
        /// <summary>
        /// The zero anchors and offsets stretch the image to fill its parent exactly.
        /// </summary>
        public static Image CreateOntopImage(Transform parent, Sprite onTopSprite, string objName = "OnTopImage")
        {
            var image = new GameObject(objName, new Type[]{typeof(RectTransform)}).AddComponent<Image>();
            image.transform.SetParent(parent);
            image.transform.localScale = Vector3.one;
            image.transform.localPosition = Vector3.zero;

            image.rectTransform.anchorMin = Vector2.zero;
            image.rectTransform.anchorMax = Vector2.one;
            image.rectTransform.offsetMin = Vector2.zero;
            image.rectTransform.offsetMax = Vector2.zero;
            image.transform.localEulerAngles = Vector3.zero;
            image.sprite = onTopSprite;
            return image;
        }

        /// <summary>
        /// Draws every sprite's whole texture, in order, onto a temporary target the size of the
        /// first texture, so later sprites cover earlier ones where they overlap. ReadPixels copies
        /// from the active RenderTexture, so the target must stay active until the pixels are read
        /// and is released afterwards. Sprites packed into an atlas contribute their whole atlas
        /// texture.
        /// </summary>
        public static Sprite CombineSprites(params Sprite[] sprites)
        {
            var width = sprites[0].texture.width;
            var height = sprites[0].texture.height;
            var renderTexture = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);

            RenderTexture.active = renderTexture;
            GL.Clear(true, true, Color.clear);

            var material = new Material(Shader.Find("Unlit/Transparent"));
            for (int i = 0; i < sprites.Length; i++)
            {
                Graphics.Blit(sprites[i].texture, renderTexture, material);
            }
            
            var combinedTexture = new Texture2D(width, height);
            combinedTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            combinedTexture.Apply();
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(renderTexture);
            Object.Destroy(material);
            return Sprite.Create(combinedTexture, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
        }

        public static TMPro.TextMeshProUGUI CreateShortcutText(Transform parent, string text, TMPro.TextMeshProUGUI existing = null)
        {
            return CreateShortcutText(parent, text, defaultShortcutOffsetMin, defaultShortcutOffsetMax, existing);
        }
        
        /// <summary>
        /// An existing text is reused without changing its layout. Only a newly created one is
        /// stretched over the parent with the given insets. The text is set and the object
        /// activated in both cases.
        /// </summary>
        public static TMPro.TextMeshProUGUI CreateShortcutText(Transform parent, string text, Vector2 offsetMin, Vector2 offsetMax, TMPro.TextMeshProUGUI existing = null)
        {
            var resText = existing;
            if (resText == null)
            {
                var shortcutPrefab = ResourceLoader<TMPro.TextMeshProUGUI>.GetResource("Prefabs/Ui", "ShortcutTextPrefab");
                resText = InstantiateChild(shortcutPrefab,
                    parent);
                resText.transform.localScale = Vector3.one;
                resText.transform.localPosition = Vector3.zero;
                resText.transform.localEulerAngles = Vector3.zero;

                resText.rectTransform.anchorMin = Vector2.zero;
                resText.rectTransform.anchorMax = Vector2.one;
                resText.rectTransform.offsetMin = offsetMin;
                resText.rectTransform.offsetMax = offsetMax;
                resText.alignment = TMPro.TextAlignmentOptions.TopLeft;
            }

            resText.text = text;
            resText.gameObject.SetActive(true);
            return resText;
        }

        /// <summary>
        /// Equal counts plus every key of a being found in b with an equal value is enough to prove
        /// both dictionaries hold the same entries.
        /// </summary>
        public static bool AreDictEqual<K, T>(Dictionary<K, T> a, Dictionary<K, T> b)
        {
            if (a.Count != b.Count) return false;
            foreach (var kvp in a)
            {
                if (!b.ContainsKey(kvp.Key) || !EqualityComparer<T>.Default.Equals(b[kvp.Key], kvp.Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both lists are sorted in place, so callers see their lists reordered. The elements must
        /// be comparable or Sort throws. Example: [3,1] and [1,3] both become [1,3] and compare
        /// equal.
        /// </summary>
        public static bool AreListsEqualUnordered<T>(List<T> a, List<T> b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            if (a == null || b == null || a.Count != b.Count)
            {
                return false;
            }
            a.Sort();
            b.Sort();
            for (int i = 0; i < a.Count; i++)
            {
                if (!Object.Equals(a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static string MakeValidFilename(string filename)
        {
            // The set of invalid characters depends on the platform. '/' is in it everywhere, so
            // "a/b" becomes "a_b" on any system.
            var invalids = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalids.Length; i++)
            {
                filename = filename.Replace(invalids[i], '_');
            }

            return filename;
        }

        /// <summary>
        /// Wraps the cell in quotes only when it holds a comma, quote, CR or LF, doubling any quote
        /// inside. Example: He said "hi" becomes "He said ""hi""" with outer quotes added.
        /// </summary>
        public static string StringToCSVCell(string str)
        {
            if(str.Contains(",") || str.Contains("\"") || str.Contains("\r") || str.Contains("\n"))
            {
                var stringBuilder = new System.Text.StringBuilder();
                stringBuilder.Append("\"");
                foreach(char nextChar in str)
                {
                    stringBuilder.Append(nextChar);
                    if(nextChar == '"')
                    {
                        stringBuilder.Append("\"");
                    }
                }
                stringBuilder.Append("\"");
                return stringBuilder.ToString();
            }

            return str;
        }

        /// <summary>
        /// Rounds half up, and also rounds up fractions just under one half. Example: 2.4995 has a
        /// fraction of 0.4995, which is above 0.499, so it gives 3. An exact whole number has
        /// fraction 0 and stays as it is.
        /// </summary>
        public static int RoundToIntFixInaccuracyUp(float val)
        {
            var down = Mathf.FloorToInt(val);
            if (val - down > 0.499) return Mathf.CeilToInt(val);
            return down;
        }
        
        /// <summary>
        /// Rounds half down, and also rounds down fractions just over one half. Example: 2.5 and
        /// 2.5005 give 2, while 2.5012 gives 3.
        /// </summary>
        public static int RoundToIntFixInaccuracyDown(float val)
        {
            var down = Mathf.FloorToInt(val);
            if (val - down >= 0.501) return Mathf.CeilToInt(val);
            return down;
        }

        /// <summary>
        /// NaN compares unequal even to itself, so callers test the result with float.IsNaN rather
        /// than ==.
        /// </summary>
        public static Vector2 CreateVector2Nan()
        {
            return new Vector2(float.NaN, float.NaN);
        }

        public static string EscapeStringToJson(string str)
        {
            // Backslashes are escaped first so that the backslashes added for quotes and newlines
            // are not doubled. Carriage returns are dropped. Example: a"b becomes a\"b.
            return str.Replace(@"\", @"\\").Replace("\"", "\\\"").Replace("\n", @"\n").Replace("\r", "");
        }

        public static void SetRandomSeed(int seed)
        {
            // The shared generator is made before seeding, as making it draws from Unity's generator.
            var randomGenerator = RandomGenerator.Instance;
            UnityEngine.Random.InitState(seed);
            // The shared generator's seed is drawn from Unity's freshly seeded state, so the same
            // seed always gives both sources the same sequence.
            randomGenerator.SetSeed(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        }
    }
}
