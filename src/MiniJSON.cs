/*
 * Deserialize hands the text to a Parser and asks it for one value. ParseValue looks at the first
 * non-whitespace character and picks the object, array, string, number or literal reader; objects
 * and arrays call ParseValue again for each nested value. Every reader shares the parser's pos
 * cursor and moves it past what it read. Syntax errors, running off the end included, surface as
 * FormatException, which Deserialize turns into null, so a partial result is never returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Infrastructure.MiniJSON
{
    /// <summary>
    /// Reads JSON text into plain objects: an object becomes a Dictionary&lt;string, object&gt; that
    /// also holds its keys in text order as a List&lt;string&gt; under "~ORDER~"; an array becomes a
    /// List&lt;object&gt;; whole numbers become long and other numbers float.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Returns null when the text is not valid JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            // A null text gives null without parsing, the same result as invalid text.
            if (json == null)
            {
                return null;
            }
            try
            {
                var parser = new Parser { json = json };
                object value = parser.ParseValue();
                // Anything but whitespace after the value makes the whole text invalid.
                parser.SkipWhitespace();
                return parser.pos == json.Length ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private class Parser
        {
            /// <summary>
            /// \G pins the match to the start index passed to Match, so the number must begin
            /// exactly at pos. A leading zero matches alone: in "01" only "0" is read, and the
            /// remaining "1" makes Deserialize return null.
            /// </summary>
            private static readonly Regex NumberPattern = new Regex(@"\G-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?");
            public string json;
            public int pos;

            public object ParseValue()
            {
                SkipWhitespace();
                char c = Peek();
                if (c == '{') return ParseObject();
                if (c == '[') return ParseArray();
                if (c == '"') return ParseString();
                // Forms such as "+1" or ".5" do not start a number here; they fall through to the
                // literal check and throw.
                if (c == '-' || char.IsAsciiDigit(c)) return ParseNumber();
                // Literals are matched as a prefix only, so "trueX" reads true and leaves "X" for
                // the caller, which then rejects the text.
                foreach (var word in new[] { ("true", (object)true), ("false", false), ("null", null) })
                {
                    if (string.CompareOrdinal(json, pos, word.Item1, 0, word.Item1.Length) == 0)
                    {
                        pos += word.Item1.Length;
                        return word.Item2;
                    }
                }
                throw new FormatException("Unexpected character at " + pos);
            }

            private Dictionary<string, object> ParseObject()
            {
                var dict = new Dictionary<string, object>();
                var order = new List<string>();
                // Steps over the opening brace that ParseValue only peeked at; ParseArray and
                // ParseString do the same with their opening character.
                pos++;
                if (!TryChar('}'))
                {
                    do
                    {
                        SkipWhitespace();
                        // A trailing comma, as in {"a":1,}, fails here because '}' is found where
                        // a key must start.
                        if (Peek() != '"') throw new FormatException("Expected a key at " + pos);
                        string key = ParseString();
                        Expect(':');
                        // A key given twice keeps its first place and its last value.
                        if (!dict.ContainsKey(key)) order.Add(key);
                        dict[key] = ParseValue();
                    } while (TryChar(','));
                    Expect('}');
                }
                dict["~ORDER~"] = order;
                return dict;
            }

            private List<object> ParseArray()
            {
                var list = new List<object>();
                pos++;
                if (!TryChar(']'))
                {
                    do
                    {
                        list.Add(ParseValue());
                    } while (TryChar(','));
                    Expect(']');
                }
                return list;
            }

            private string ParseString()
            {
                var sb = new StringBuilder();
                pos++;
                // Characters other than a backslash are copied unchanged, control characters
                // included. An unterminated string makes Next throw at the end of the text.
                for (char c = Next(); c != '"'; c = Next())
                {
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    char e = Next();
                    // The escape letter's index selects the character at the same place in the
                    // second string, e.g. 'n' at index 5 gives a newline.
                    int simple = "\"\\/bfnrt".IndexOf(e);
                    if (simple >= 0)
                        sb.Append("\"\\/\b\f\n\r\t"[simple]);
                    else if (e == 'u' && pos + 4 <= json.Length && ushort.TryParse(json.AsSpan(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ushort code))
                    {
                        sb.Append((char)code);
                        pos += 4;
                    }
                    else throw new FormatException("Bad escape at " + pos);
                }
                return sb.ToString();
            }

            private object ParseNumber()
            {
                Match m = NumberPattern.Match(json, pos);
                if (!m.Success) throw new FormatException("Bad number at " + pos);
                pos += m.Length;
                // Without fraction or exponent the number is whole; a whole number too large for long
                // is read as float.
                if (!m.Groups[2].Success && !m.Groups[3].Success && long.TryParse(m.Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l)) return l;
                return float.Parse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            public void SkipWhitespace()
            {
                // A byte order mark is skipped like whitespace.
                while (pos < json.Length && " \t\n\r\uFEFF".IndexOf(json[pos]) >= 0) pos++;
            }

            private char Peek() => pos < json.Length ? json[pos] : throw new FormatException("Unexpected end");

            private char Next()
            {
                char c = Peek();
                pos++;
                return c;
            }

            /// <summary>
            /// Whitespace is skipped first, so commas, colons and closing brackets may be
            /// surrounded by whitespace.
            /// </summary>
            private bool TryChar(char c)
            {
                SkipWhitespace();
                if (pos >= json.Length || json[pos] != c) return false;
                pos++;
                return true;
            }

            private void Expect(char c)
            {
                if (!TryChar(c)) throw new FormatException("Expected '" + c + "' at " + pos);
            }
        }
    }
}
