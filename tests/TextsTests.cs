/*
 * Checks the text lookup and formatting helpers against config that the constructor loads and
 * connects anew for every test. It covers lookups with arguments, names and descriptions, keys
 * built from ids, subkeys and name pools, and also wrapping, value lists, number and Roman numeral
 * formatting, highlight tags and the string builder.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using Xunit;

namespace MobileBase
{
    public class TextsTests
    {
        public TextsTests()
        {
            ConfigTests.Connect(ConfigTests.Load());
        }

        [Fact]
        public void TextsComeFromTheLoadedTextFilesThroughTheConnector()
        {
            // "greet" takes one argument, and its text spans two lines.
            Assert.Equal("Hello Ann!\nBye", TextUtils.GetText("greet", "Ann"));
            // A missing key and a text its arguments cannot fill both come back as the key.
            Assert.Equal("no.such", TextUtils.GetText("no.such"));
            Assert.Equal("greet", TextUtils.GetText("greet"));
            Assert.Equal(("Soldier", "Holds the line"), (TextUtils.GetName("unit.soldier"), TextUtils.GetDesc("unit.soldier")));
            Assert.Equal("Mod Knight", TextUtils.GetName("unit.knight"));
            // The knight has a name but no description, so the two are looked up separately.
            Assert.False(TextUtils.HasDesc("unit.knight"));
            Assert.True(TextUtils.HasKeyAndId("items.{0}.name", "sword"));
            // The id fills "{0}" to build the key, and "Ann" then fills the looked-up text.
            Assert.Equal("Sword of Ann", TextUtils.GetTextFromKeyAndId("items.{0}.name", "sword", "Ann"));
            // The subkeys under "unit" come back in the order the config lists them.
            Assert.Equal(new[] { "soldier", "knight" }, TextUtils.GetTextSubkeys("unit"));
            Assert.Equal(new[] { "Ann", "Björn" }, TextUtils.GetRandomNamePool("names"));
            Assert.Contains(TextUtils.GetRandomNameFromPool("names"), new[] { "Ann", "Björn" });
            // A pool that can't be used gives the fallback "NoName", while a missing pool gives
            // null from GetRandomNamePool.
            Assert.Equal("NoName", TextUtils.GetRandomNameFromPool("bad"));
            Assert.Null(TextUtils.GetRandomNamePool("missing"));
        }

        [Fact]
        public void CutTextBreaksAtTheLastSpaceOrCutsHard()
        {
            // At width 4, "aaa bbb" breaks at its space; "cccccc" has no space, so it is cut into
            // "cccc" and "cc"; the "\r\n" becomes a single "\n".
            Assert.Equal("aaa\nbbb\ncccc\ncc\nd", GameSpecificConnector.TextsConfig.CutText("aaa bbb cccccc\r\nd", 4));
        }

        [Fact]
        public void ValueListsNumbersAndHighlightsAreFormatted()
        {
            var values = new Dictionary<string, float> { ["hp"] = 2, ["armor"] = 1, ["speed"] = -0.25f };
            // Values print with one decimal, so -0.25 shows as -0.3; only hp gets a percentage,
            // and armor yields no line at all.
            Assert.Equal("2.0 hp (200%)\n-0.3 speed", GameSpecificConnector.TextsConfig.GetValueListText(values, "bonus.{0}"));
            Assert.Equal("12.5%", TextUtils.GetPercentValueText(0.125f));
            // The 4-digit form keeps three significant digits (1.23K) and the 3-digit form keeps
            // two (1.2K, 12M).
            Assert.Equal(new[] { "1.23K", "2.5M", "1.2K", "12M" }, new[] { TextUtils.GetNumberLimitedDigits4(1234), TextUtils.GetNumberLimitedDigits4(2500000), TextUtils.GetNumberLimitedDigits3(1234), TextUtils.GetNumberLimitedDigits3(12345678) });
            // 11 stays in digits rather than becoming a numeral.
            Assert.Equal(new[] { "IV", "VII", "IX", "11" }, new[] { 4, 7, 9, 11 }.Select(TextUtils.GetRomanNumberText));
            Assert.Equal("a <color=#85E29B>b</color>", "a <highlight>b</highlight>".FormatHighlight());
            var sb = new MyStringBuilder().AddText("a").AddText("b").AddTextAfterComma("c").AddTextNextLine().AddText("d").AddTextNextParagraph("e");
            // Trace: "a" and "b" join as "ab", the comma step adds ", c", the next line adds "\n"
            // before "d", and the paragraph step adds "\n\n" before "e".
            Assert.Equal("ab, c\nd\n\ne", sb.ToString());
        }
    }
}
