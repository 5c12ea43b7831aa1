/*
 * Looks up strings in a ConfigEntity by dotted key and formats them with string.Format, with
 * helpers built on that: random names from lists under 'pools.', keys assembled from a template
 * and an id, word wrapping to a maximum line length, and bonus lines for stat dictionaries. Most
 * lookups of a missing key fall back to returning the key itself, while the pool helpers log and
 * return null or the name NoName.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

#nullable enable

namespace Infrastructure
{
    public class TextsManager
    {
        private ConfigEntity textsConfig;
        public ConfigEntity Config => textsConfig;

        public TextsManager(ConfigEntity textsConfig)
        {
            this.textsConfig = textsConfig;
        }
        public string GetText(string key, params object[] format)
        {
            // A missing key logs a warning and returns the key itself, so an absent text shows up
            // as its key on screen.
            if (!textsConfig.HasPath(key))
            {
                Debug.LogWarning("Can't find text: " + key);
                return key;
            }
            try
            {
                // Literal backslash-n sequences in the stored text become real newlines after
                // formatting.
                return string.Format(textsConfig.GetValue<string>(key), format).Replace("\\n", "\n");
            }
            catch (FormatException formatException)
            {
                // A bad placeholder, such as {2} with only two arguments, is logged with the key
                // and arguments, and the key is returned instead of throwing.
                Debug.LogError("Format exception with key/format: " + key + " / " + string.Join(";",
                    format.Select(x => x.ToString()).ToArray()));
                Debug.LogException(formatException);
                return key;
            }
        }

        public string GetTextOrReturnKey(string key, params object[] format)
        {
            // A missing key uses the key itself as the format string; unlike GetText, backslash-n
            // sequences are not converted and a FormatException propagates.
            return string.Format(textsConfig.GetValueOrDefault<string>(key, key), format);
        }

        public string GetTextOrDefault(string key, string defaultValue, params object[] format)
        {
            string str = textsConfig.GetValueOrDefault<string>(key, defaultValue);
            // Null or empty values are returned without formatting, so a null default yields null.
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            try
            {
                return string.Format(str, format);
            }
            catch (FormatException)
            {
                Debug.LogError("FormatException when parsing string:\n" + str);
                // The exception is logged and rethrown, so the caller still sees the bad format.
                throw;
            }
        }

        public List<string>? GetRandomNamePool(string poolName)
        {
            if (!textsConfig.HasPath("pools." + poolName))
            {
                Utils.LogException("Can't find name pool: " + poolName);
                return null;
            }
            var pool = textsConfig.GetValue<object>("pools." + poolName);
            if (!(pool is List<object> names))
            {
                Utils.LogException("Name pool " + poolName + " is not a list of objects but a " +
                                    pool.GetType().Name);
                return null;
            }

            // Cast<string> requires every element to be a string; the result is a new list.
            return names.Cast<string>().ToList();
        }

        public string GetRandomNameFromPool(string poolName)
        {
            if (!textsConfig.HasPath("pools." + poolName))
            {
                Utils.LogException("Can't find name pool: " + poolName);
                return "NoName";
            }
            var pool = textsConfig.GetValue<object>("pools." + poolName);
            if (!(pool is List<object> names))
            {
                Utils.LogException("Name pool " + poolName + " is not a list of objects but a " +
                                   pool.GetType().Name);
                return "NoName";
            }
            // Picks one element of the raw list; only a string result is accepted.
            var name = names.GetRandomElement();
            if (!(name is string))
            {
                Utils.LogException("Selected from pool " + poolName + " is not a string but a " + name?.GetType().Name);
                return "NoName";
            }
            return name as string;
        }

        public bool HasKey(string key)
        {
            return textsConfig.HasPath(key);
        }

        public bool HasKeyAndId(string key, string id)
        {
            // key is a format template filled with id, e.g. 'items.{0}.name' with 'sword' checks
            // 'items.sword.name'.
            return HasKey(string.Format(key, id));
        }

        public string GetTextFromKeyAndId(string key, string id, params object[] format)
        {
            return GetTextOrReturnKey(string.Format(key, id), format);
        }

        /// <summary>
        /// Word-wraps orig so no output line exceeds maxLineSize characters, breaking at the last
        /// space seen on the current line or, when there is none, cutting the word. With
        /// maxLineSize 5, 'aaa bbb ccc' becomes 'aaa', 'bbb' and 'ccc' on separate lines; with 3,
        /// 'abcdefg' becomes 'abc', 'def' and 'g'.
        /// </summary>
        public string CutText(string orig, int maxLineSize)
        {
            StringBuilder result = new StringBuilder();
            // Normalizing Windows line endings first means only a bare newline has to be handled
            // as an existing line break.
            orig = orig.Replace("\r\n", "\n");
            int lastSpacePos = -1;
            int lastLineEnd = 0;
            int i;
            for (i = 0; i < orig.Length; i++)
            {
                // Spaces are recorded before the length check, so a space at the limit position
                // itself can become the break point.
                if (orig[i] == ' ')
                {
                    lastSpacePos = i;
                }

                if (orig[i] == '\n')
                {
                    // Existing newlines are kept, and each one resets both the line start and the
                    // remembered space.
                    result.AppendLine(orig.Substring(lastLineEnd, i - lastLineEnd));
                    lastSpacePos = -1;
                    lastLineEnd = i + 1;
                }
                else if (i - lastLineEnd >= maxLineSize)
                {
                    // With no space on this line, exactly maxLineSize characters are written, and
                    // i steps back so the current character is examined again as the first of the
                    // next line.
                    if (lastSpacePos < 0)
                    {
                        result.AppendLine(orig.Substring(lastLineEnd, maxLineSize));
                        lastLineEnd = i;
                        i--;
                    }
                    else
                    {
                        result.AppendLine(orig.Substring(lastLineEnd, lastSpacePos - lastLineEnd));
                        // Resumes just after the space, so the space itself is dropped from the
                        // output.
                        i = lastSpacePos;
                        lastSpacePos = -1;
                        lastLineEnd = i + 1;
                    }
                }
            }

            // Any remaining text is appended without a trailing newline.
            if (i > lastLineEnd)
            {
                result.Append(orig.Substring(lastLineEnd));
            }

            // AppendLine writes Environment.NewLine, so this turns carriage-return pairs back into
            // plain newlines.
            return result.ToString().Replace("\r\n", "\n");
        }

        public string GetValueListText<T>(Dictionary<string, T> values, string keyFormat)
        {
            StringBuilder str = new StringBuilder();
            foreach (var value in values)
            {
                // Stats without a key in the texts config yield an empty string and are skipped,
                // so no blank lines appear.
                var text = GetDisplayBonus(keyFormat, value.Key, value.Value);
                if (!string.IsNullOrEmpty(text))
                {
                    if (str.Length > 0)
                    {
                        // Newlines go only between entries, never before the first or after the
                        // last.
                        str.AppendLine("");
                    }
                    str.Append(text);
                }
            }

            return str.ToString();
        }

        public string GetDisplayBonus<T>(string keyFormat, string stat, T value)
        {
            string key = string.Format(keyFormat, stat);
            if (!HasKey(key))
            {
                return "";
            }
            // Any IConvertible value works here; the conversion uses the invariant culture.
            var bonus = Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
            // The format arguments are, in order, false, the value with one decimal and the value
            // times 100 with none, so the numbers sit at positions {1} and {2}; e.g. 0.5 gives
            // '0.5' and '50'. Replacing '+-' lets a template such as '+{2}%' show '-50%' for -0.5.
            return GetText(
                key, 
                false, 
                bonus.ToString("0.0"),
                (bonus * 100).ToString("0")).Replace("+-", "-");
        }
    }
}
