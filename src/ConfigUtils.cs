/*
 * Converts raw configuration values and sub-trees into typed data: scalars, colours, positions,
 * vectors, ranges, enums, registered types, sets, dictionaries and arrays. ParseConfigValue is the
 * central conversion, used by ConfigEntity's typed getters and by most helpers here. It checks
 * target types in a fixed order and falls back to Convert.ChangeType with invariant culture.
 * Dictionary and set helpers read an entity's child names and convert each child's value. The
 * extension methods read absolute or relative values from a ConfigEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine;
using System.Reflection;

namespace Infrastructure
{
    public static class ConfigUtils
    {
        public static Dictionary<K, T> ParseDictionarySpecificKey<K, T>(ConfigEntity parentEntity, string key = null)
        {
            // Parses values as T, then converts each string child name into K, e.g. child names
            // "1" and "2" become int keys.
            return ParseDictionary<T>(parentEntity, key).ToDictionary(x => ParseConfigValue<K>(x.Key), x => x.Value);
        }
        public static Dictionary<string, T> ParseDictionary<ORG, T>(ConfigEntity parentEntity, string key, Func<ORG, string, T> converter)
        {
            ConfigEntity dictEntity = null;
            // An empty key means the parent itself is the dictionary; a missing child leaves
            // dictEntity null, which yields an empty dictionary.
            if (String.IsNullOrEmpty(key))
                dictEntity = parentEntity;
            else
            {
                if (parentEntity.HasChild(key))
                {
                    dictEntity = parentEntity.GetChild(key);
                }
            }
            return ParseDictionary(dictEntity, converter);
        }
        public static Dictionary<string, T> ParseDictionary<ORG, T>(ConfigEntity dictEntity, Func<ORG, string, T> converter)
        {
            Dictionary<string, T> dict = new Dictionary<string, T>();
            if (dictEntity != null)
            {
                foreach (string entryName in dictEntity.ChildNames)
                {
                    // The converter receives the value read as ORG together with the child's name.
                    dict[entryName] = converter(dictEntity.GetValue<ORG>(entryName), entryName);
                }
            }
            return dict;
        }
        public static Dictionary<string, T> ParseDictionary<T>(ConfigEntity parentEntity, string key)
        {
            if (String.IsNullOrEmpty(key))
                return ParseDictionary<T>(parentEntity);
            ConfigEntity dictEntity = null;
            if (parentEntity.HasChild(key))
                dictEntity = parentEntity.GetChild(key);
            return ParseDictionary<T>(dictEntity);
        }


        public static Dictionary<string, T> ParseDictionary<T>(ConfigEntity dictEntity)
        {
            Dictionary<string, T> dict = new Dictionary<string, T>();
            if (dictEntity != null)
            {
                foreach (string entryName in dictEntity.ChildNames)
                {
                    // Values are read as object and converted here, so conversion errors propagate
                    // rather than falling back to a default.
                    dict[entryName] = ParseConfigValue<T>(dictEntity.GetValue<object>(entryName));
                }
            }
            return dict;
        }
        public static T[] ParseArray<T>(ConfigEntity config, string key)
        {
            return ParseArray<T>(config, key, new T[0]);
        }
        public static T[] ParseArray<T>(ConfigEntity config, string key, T[] defaultValue)
        {
            // A missing key returns the supplied default; a value that is not a list ends up as an
            // empty array once the failed conversion is logged.
            if (!config.HasChild(key))
                return defaultValue;
            List<object> items = config.GetValueOrDefault<List<object>>(key, new List<object>());
            T[] ret = new T[items.Count];
            for (int i = 0; i < items.Count; i++)
                ret[i] = ParseConfigValue<T>(items[i]);
            return ret;
        }
        public static T ParseConfigValue<T>(ConfigEntity config, string key)
        {
            return ParseConfigValue<T>(config.GetValue<object>(key));
        }
        public static T ParseConfigValue<T>(ConfigEntity config, string key, T defaultValue)
        {
            // The default is used only when the key is absent; a present but unconvertible value
            // still throws.
            if (!config.HasChild(key)) return defaultValue;
            return ParseConfigValue<T>(config, key);
        }
        public static T ParseConfigValue<T>(object val)
        {
            // Values already of the target type skip every conversion below.
            if (val is T)
                return (T)val;
            try
            {
                if (typeof(T) == typeof(Color) && val is string)
                    return (T)(object)ParseColor(val as string);
                if (typeof(T) == typeof(GridPosition) && val is string)
                    return (T)(object)ParseGridPosition(val as string);
                if (typeof(T) == typeof(WorldPosition) && val is string)
                    return (T)(object)ParseWorldPosition(val as string);
                if (typeof(T) == typeof(Vector3) && val is string)
                    return (T)(object)ParseVector(val as string);
                if (typeof(T) == typeof(RangeValue))
                    return (T)(object)ParseRangeValue(val);
                // TypeBase subclasses are looked up by key string through TypesManager.GetByKey,
                // invoked generically via reflection.
                if (typeof(TypeBase).IsAssignableFrom(typeof(T)) && val is string)
                {
                    return (T)typeof(TypesManager).GetMethod("GetByKey").MakeGenericMethod(typeof(T)).Invoke(GameSpecificConnector.TypesManager, new object[] { val as string });
                }
                if (typeof(T) == typeof(HashSet<string>) && val is ConfigEntity)
                {
                    return (T)(object)ParseSet(val as ConfigEntity, null);
                }
                // Types implementing these interfaces are instantiated by class name, with the
                // config value passed as the single constructor argument.
                if (typeof(ICreateFromConfig).IsAssignableFrom(typeof(T)) && val is ConfigEntity)
                {
                    return Utils.InstantiateByClass<T>(typeof(T).FullName, null, typeof(T).Assembly.FullName, new object[] { val });
                }
                if (typeof(ICreateFromString).IsAssignableFrom(typeof(T)) && val is string)
                {
                    return Utils.InstantiateByClass<T>(typeof(T).FullName, null, typeof(T).Assembly.FullName, new object[] { val });
                }
                if (typeof(T).IsEnum && val is string)
                {
                    return (T)Enum.Parse(typeof(T), val as string);
                }
                // Only an exact ConfigEntity value is turned into a Dictionary, by calling
                // ParseDictionarySpecificKey with the target key and value types.
                if (val.GetType() == typeof(ConfigEntity) && typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    Type keyType = typeof(T).GetGenericArguments()[0];
                    Type valueType = typeof(T).GetGenericArguments()[1];
                    return (T)typeof(ConfigUtils).GetMethod("ParseDictionarySpecificKey")
                        .MakeGenericMethod(keyType, valueType)
                        .Invoke(null, Utils.MakeArray(val, null));
                }
                // Invariant culture makes "1.5" parse the same regardless of system locale.
                return (T)Convert.ChangeType(val, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // Errors are logged with the source and target types and then rethrown to the
                // caller.
                Debug.LogException(ex);
                Debug.LogErrorFormat("Error parsing config value of type {0} to type {1}. ToString() of value: {2}", val.GetType(), typeof(T), val.ToString());
                throw ex;
            }
        }
        


        public static HashSet<string> ParseSet(ConfigEntity config, string key)
        {
            // Only children set to true are members, e.g. {a: true, b: false} gives {"a"}.
            return new HashSet<string>(ParseDictionary<bool>(config, key).Where(x=>x.Value).Select(x => x.Key));
        }
        public static HashSet<T> ParseSetType<T>(ConfigEntity config, string key, bool allowSingle = false)
        {
            // With allowSingle, a plain value at the key becomes a one-element set instead of
            // being read as a dictionary.
            if (allowSingle && config.HasPath(key) && !config.HasConfigEntityChild(key))
            {
                return Utils.MakeHashset(config.GetValue<T>(key));
            }
            return new HashSet<T>(ParseDictionary<bool>(config, key).Where(x => x.Value).Select(x => ParseConfigValue<T>(x.Key)));
        }
        public static float ParseMultiNumber(ConfigEntity config, string key, float defaultVal = float.NaN)
        {
            // A plain value is read directly; without a default, a missing key is logged and
            // yields 0.
            if (!String.IsNullOrEmpty(key) && !config.HasConfigEntityChild(key))
            {
                if (!float.IsNaN(defaultVal))
                    return config.GetValueOrDefault<float>(key, defaultVal);
                else
                    return config.GetValue<float>(key);
            }
            var parsed = ParseDictionary<float>(config, key);
            float ret = 1;
            float added = 0;
            // Children whose names start with "~add" are summed and all others multiplied, e.g.
            // {a: 2, b: 3, ~add1: 0.5} gives 2 × 3 + 0.5 = 6.5; an empty set gives 1.
            foreach(var entry in parsed)
                if (entry.Key.StartsWith("~add"))
                    added += entry.Value;
                else ret *= entry.Value;
            return ret + added;

        }

        private static WorldPosition ParseWorldPosition(string valueStr)
        {
            string[] splittedPos = valueStr.Split(',');
            float x = 0, y = 0;
            // Exactly two comma-separated floats are required; otherwise the error is logged and
            // null is returned.
            if (splittedPos.Length != 2 || !Utils.TryParseFloat(splittedPos[0], out x) || !Utils.TryParseFloat(splittedPos[1], out y))
            {
                Debug.LogException(new LoggedException("Can't parse WorldPosition str: " + valueStr));
                return null;
            }
            return new WorldPosition(x, y);
        }

        private static GridPosition ParseGridPosition(string valueStr)
        {
            string[] splittedPos = valueStr.Split(',');
            int x = 0, y = 0;
            if (splittedPos.Length != 2 || !Utils.TryParseInt(splittedPos[0], out x) || !Utils.TryParseInt(splittedPos[1], out y))
            {
                Debug.LogException(new LoggedException("Can't parse GridPosition str: " + valueStr));
                return null;
            }
            return new GridPosition(x, y);
        }
        private static Vector3 ParseVector(string valueStr)
        {
            string[] splittedPos = valueStr.Split(',');
            float x = 0, y = 0, z = 0;
            // Two or three parts are accepted; on failure the error is logged and a zero vector
            // returned.
            if (splittedPos.Length < 2 || splittedPos.Length > 3
                || !Utils.TryParseFloat(splittedPos[0], out x) || !Utils.TryParseFloat(splittedPos[1], out y))
            {
                Debug.LogException(new LoggedException("Can't parse Vector str: " + valueStr));
                return new Vector3();
            }
            // A missing or unparsable third part leaves z at 0, e.g. "1,2" gives (1, 2, 0).
            if (splittedPos.Length < 3 || !Utils.TryParseFloat(splittedPos[2], out z))
                z = 0;
            return new Vector3(x, y, z);
        }

        private static RangeValue ParseRangeValue(object val)
        {
            // Numeric values become a single float; strings are handed to RangeValue's own string
            // parsing.
            if (val is float)
                return new RangeValue((float)val);
            if (val is int)
                return new RangeValue((float)(int)val);
            if (val is long)
                return new RangeValue((float)(long)val);
            if (val is string)
                return new RangeValue(val as string);
            throw new LoggedException("Can't parse RangeValue from type: " + val.GetType());
        }

        public static Color ParseColor(string colorStr)
        {

            string[] ConvertHexToFloat(string str)
            {
                // Every two hex digits give one channel, clamped to 0–255; eight or more digits
                // add an alpha channel.
                var ret = new string[str.Length >= 8 ? 4 : 3];
                for (int i = 0; i < ret.Length; i++)
                    ret[i] = Mathf.Clamp((Utils.ParseIntHex(str.Substring(i * 2, 2))), 0, 255).ToString();
                return ret;
            }
            // Either "#" hex or comma-separated 0–255 numbers are accepted; both become decimal
            // strings for the same scaling below.
            string[] splittedColors = colorStr.StartsWith("#") ? ConvertHexToFloat(colorStr.Substring(1)) : colorStr.Split(',');

            if (splittedColors.Length < 3)
            {
                Debug.LogException(new LoggedException("Can't parse Color str: " + colorStr));
                return new Color();
            }
            // Channels are scaled from 0–255 to 0–1, e.g. "255,128,0" gives (1, about 0.502, 0)
            // with alpha 1 when absent.
            return new Color(
                Utils.ParseFloat(splittedColors[0]) / 255,
                Utils.ParseFloat(splittedColors[1]) / 255,
                Utils.ParseFloat(splittedColors[2]) / 255,
                splittedColors.Length > 3 ? (Utils.ParseFloat(splittedColors[3]) / 255) : 1);
        }


        public static GridPosition GetGridFromFloatAndMul(this ConfigEntity config, string key, float mul)
        {
            // The world position is scaled by mul and then snapped to the closest grid corner.
            return (ParseConfigValue<WorldPosition>(config, key) * mul).ToClosestGridCorner().ToGridPosition();
        }
        public static float GetFloatAbsOrRel(this ConfigEntity config, string key, float mul, float defaultValue)
        {
            // An absolute key wins; otherwise key + "-rel" is scaled, e.g. "width-rel": 0.5 with
            // mul 40 gives 20.
            if (config.HasPath(key))
                return config.GetValue<float>(key);
            if (config.HasPath(key + "-rel"))
                return config.GetValue<float>(key + "-rel") * mul;
            return defaultValue;
        }
        public static int GetIntAbsOrRel(this ConfigEntity config, string key, float mul, int defaultValue)
        {
            if (config.HasPath(key))
                return config.GetValue<int>(key);
            // Relative values are rounded to the nearest int after scaling, e.g. 0.25 × 10 gives 2
            // (2.5 rounds to even).
            if (config.HasPath(key + "-rel"))
                return Mathf.RoundToInt(config.GetValue<float>(key + "-rel") * mul);
            return defaultValue;
        }
    }
}
