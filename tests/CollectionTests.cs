/*
 * Tests Infrastructure's collection and string helpers by building small inputs and asserting
 * exact results, so each expected value records a helper's contract. The areas covered are delayed
 * add/remove registers, two-way maps, id mapping, lazy sequence helpers, counting dictionaries,
 * and escaping for CSV, JSON and file names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using Xunit;

namespace MobileBase
{
    public class CollectionTests
    {
        [Fact]
        public void DelayedRegistersDeliverOnFlush()
        {
            var log = new List<string>();
            var merged = new DelayedAddRegister<string>(x => log.Add("+" + x), x => log.Add("-" + x));
            merged.ObjectAdded("a");
            merged.ObjectAdded("b");
            merged.ObjectRemoved("b");
            merged.ObjectRemoved("c");
            merged.ObjectAdded("c");
            // Calls are only recorded here; no handler runs before the first flush.
            Assert.Empty(log);
            merged.CallHandlers();
            // The second flush adds nothing, so a flush uses up the pending calls.
            merged.CallHandlers();
            // The last call per object wins; adds come first.
            Assert.Equal(new[] { "+a", "+c", "-b" }, log);

            log.Clear();
            // The ordered register replays every call in the order made and collapses nothing, so
            // "a" gives three entries.
            var ordered = new OrderedDelayedAddRegister<string>(x => log.Add("+" + x), x => log.Add("-" + x));
            ordered.ObjectRemoved("a");
            ordered.ObjectAdded("a");
            ordered.ObjectRemoved("a");
            ordered.CallHandlers();
            ordered.CallHandlers();
            Assert.Equal(new[] { "-a", "+a", "-a" }, log);
        }

        [Fact]
        public void MapsKeepBothSidesInStep()
        {
            var dict = new TwoWayDict<string, Pair<int, int>>();
            dict.Add("a", new Pair<int, int>(1, 2));
            dict.Add("b", new Pair<int, int>(3, 4));
            // A value already held under another key throws. A new Pair with equal parts counts as
            // held, so pairs compare by value.
            Assert.Throws<InvalidOperationException>(() => dict.Add("c", new Pair<int, int>(1, 2)));
            Assert.Throws<InvalidOperationException>(() => dict.Add("a", new Pair<int, int>(5, 6)));
            // Removing by the value side also clears its key, just as removing by key at the next
            // line clears the value.
            dict.Remove(new Pair<int, int>(1, 2));
            dict.Remove("b");
            // A key that is not held is ignored without throwing.
            dict.Remove("missing");
            Assert.Empty(dict.Dict1);
            Assert.Empty(dict.Dict2);
            // A key that is not held leaves both maps alone, also for value types.
            var numbers = new TwoWayDict<string, int>();
            numbers.Add("zero", 0);
            numbers.Add("one", 1);
            numbers.Remove("missing");
            numbers.Remove("one");
            Assert.Equal(new[] { "zero" }, numbers.Dict1.Keys);
            Assert.Equal(new[] { 0 }, numbers.Dict2.Keys);
            var names = new TwoWayDict<int, string>();
            names.Add(0, "zero");
            // A string argument removes by the value side here, and "nine" is not held.
            names.Remove("nine");
            Assert.Equal((1, 1), (names.Dict1.Count, names.Dict2.Count));
            Assert.True(new Pair<string, int>("x", 1) == new Pair<string, int>("x", 1));
            // Comparing a Pair with null gives not-equal rather than throwing.
            Assert.True(new Pair<string, int>("x", 1) != null);

            var ids = new IdMapper<string>();
            // Ids start at 0 in first-seen order, and a repeated object keeps its id.
            Assert.Equal((0, 1, 0), (ids.GetObjId("grass"), ids.GetObjId("sand"), ids.GetObjId("grass")));
            // An id never handed out gives null.
            Assert.Equal(("sand", null), (ids.GetObjFromId(1), ids.GetObjFromId(2)));
        }

        [Fact]
        public void SequenceHelpersAreLazyAndCountAsTheySay()
        {
            // Both views read the lists only when enumerated, so the item added afterwards shows
            // up in each.
            var lists = new List<List<int>> { new() { 1 } };
            var all = new ToEnumerable<int>(lists);
            var combined = lists.CombineSublists();
            lists[0].Add(2);
            Assert.Equal(new[] { 1, 2 }, all);
            Assert.Equal(new[] { 1, 2 }, combined);
            // A sublist added later is also seen by ToEnumerable.
            lists.Add(new List<int> { 3 });
            Assert.Equal(new[] { 1, 2, 3 }, all);
            Assert.Empty(((List<int>)null).EmptyIfNull());
            // A null array yields one shared empty instance rather than a new one.
            Assert.Same(EmptyEnumerables<int>.EmptyEnumerable, ((int[])null).EmptyIfNull());
            Assert.Empty(new List<int[]>().CombineSublists());
            Assert.Equal((true, false, false), (new[] { 1 }.IsSingle(), Enumerable.Range(0, int.MaxValue).IsSingle(), new int[0].IsSingle()));
            // Duplicates are ignored: {1,1,2} matches {2,1} because both hold the values 1 and 2.
            Assert.True(new[] { 1, 1, 2 }.EqualsUnordered(new[] { 2, 1 }));
            Assert.False(new[] { 1, 3 }.EqualsUnordered(new[] { 1 }));
            // Matches may overlap: "aa" is found at index 0 and index 1 of "aaa".
            Assert.Equal((2, 0), ("aaa".CountOccurences("aa"), "abc".CountOccurences("x")));
            Assert.Equal((2, -1), (new[] { 5, 6, 7 }.IndexOf(7), new[] { 5 }.IndexOf(7)));
            // The arguments are start and count: from 2, three numbers.
            Assert.Equal(new[] { 2, 3, 4 }, Utils.MakeCountingEnum(2, 3));
            Assert.True(Utils.AreListsEqualUnordered(new List<int> { 3, 1 }, new List<int> { 1, 3 }));
            // A null list is unequal to a real one instead of throwing.
            Assert.False(Utils.AreListsEqualUnordered(new List<int> { 1 }, null));
        }

        [Fact]
        public void DictionaryHelpersAddReduceAndDropEmptyEntries()
        {
            var counts = new Dictionary<string, int> { ["wood"] = 3 };
            var built = 0;
            // The factory runs only for a missing key: "wood" keeps 3, and the second "ore" call
            // returns the stored 7, so built stays 0.
            Assert.Equal((3, 7, 7), (counts.GetOrAddFunc("wood", () => ++built), counts.GetOrAddFunc("ore", () => 7), counts.GetOrAddFunc("ore", () => ++built)));
            Assert.Equal(0, built);
            // A missing key starts from 0 (gold 0+2=2), and GetOrDefault adds nothing.
            Assert.Equal((5, 2, 9), (counts.AddToKey("wood", 2), counts.AddToKey("gold", 2), counts.GetOrDefault("x", 9)));
            // The result tells whether the key was deleted: wood 5-1=4 stays, gold 2-5 drops below
            // zero and goes, and an absent key gives false.
            Assert.Equal((false, true, false), (counts.ReduceAndDeleteIfZero("wood", 1), counts.ReduceAndDeleteIfZero("gold", 5), counts.ReduceAndDeleteIfZero("x", 1)));
            Assert.Equal(new Dictionary<string, int> { ["wood"] = 4, ["ore"] = 7 }, counts);
            Assert.True(Utils.AreDictEqual(counts, new Dictionary<string, int> { ["ore"] = 7, ["wood"] = 4 }));

            // A failed payment changes nothing; a missing resource with zero need passes.
            Assert.False(Utils.RemoveCostsDict(new Dictionary<string, int> { ["wood"] = 2, ["ore"] = 8 }, counts));
            // Wood 4-4 leaves a zero entry, and "gold" is not added.
            Assert.True(Utils.RemoveCostsDict(new Dictionary<string, int> { ["wood"] = 4, ["gold"] = 0 }, counts));
            Assert.Equal((0, false), (counts["wood"], counts.ContainsKey("gold")));

            var sets = new Dictionary<int, HashSet<string>> { [1] = new() { "a", "b" } };
            // Only removing the last item deletes the set and returns true.
            Assert.Equal((false, true), (sets.RemoveAndDeleteIfLast(1, "a"), sets.RemoveAndDeleteIfLast(1, "b")));
            var lists = new Dictionary<int, List<string>> { [1] = new() { "a" } };
            Assert.True(lists.RemoveInnerAndDeleteIfEmpty(1, "a"));
            Assert.Empty(lists);

            counts.ToArrays(out var keys, out var vals);
            Assert.Equal(counts, keys.ArraysToDict(vals));
            // For duplicate keys the later pair wins, giving 1→3.
            Assert.Equal(new Dictionary<int, int> { [1] = 3 }, ExtensionUtils.ToDictionary(new[] { KeyValuePair.Create(1, 2), KeyValuePair.Create(1, 3) }));
        }

        [Fact]
        public void StringsAreEscapedForCsvJsonAndFileNames()
        {
            // A cell with a comma or quote is wrapped in quotes, with inner quotes doubled.
            Assert.Equal(("plain", "\"a,\"\"b\"\"\""), (Utils.StringToCSVCell("plain"), Utils.StringToCSVCell("a,\"b\"")));
            Assert.Equal("\"x\ny\"", Utils.StringToCSVCell("x\ny"));
            // Backslash and quote get a backslash, and "\r\n" becomes the two characters \n, so
            // the carriage return is dropped.
            Assert.Equal("a\\\\b \\\"q\\\" \\nz", Utils.EscapeStringToJson("a\\b \"q\" \r\nz"));
            // Both '/' and the null character become '_'.
            Assert.Equal("a_b_c.txt", Utils.MakeValidFilename("a/b\0c.txt"));
        }
    }
}
