/*
 * Checks how ConfigManager and JsonConfigParser turn JSON texts into ConfigEntity trees. The tests
 * cover load order across bundled resources and a mod folder, typed value parsing, entry order and
 * overriding, parent inheritance with deletion and reset, and logging of broken input. Load points
 * the static Resources.Folder at the test data before it builds a manager, so it has to run before
 * anything reads resources. Connect hands a GameConfig to GameSpecificConnector through its
 * onConfigRequired event. CaptureLog and Parse let a test feed raw texts to the parser and read
 * what it logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Xunit;

namespace MobileBase
{
    public class ConfigTests
    {
        /// <summary>The game's config holder, as the game hands it in through onConfigRequired.</summary>
        public class GameConfig : IGameConfig
        {
            /// <summary>
            /// Builds a TextsManager from manager.texts, so the manager it is given must already
            /// have its texts loaded.
            /// </summary>
            public GameConfig(ConfigManager manager)
            {
                ConfigManager = manager;
                TextsManager = new TextsManager(manager.texts);
            }

            public ConfigManager ConfigManager { get; }
            public TextsManager TextsManager { get; }
            public int VersionBuildNumberInstance => 1;
            public ModUtils ModUtils => null;
        }

        /// <summary>
        /// Resolved against AppContext.BaseDirectory, so the Data/Config tree has to sit next to
        /// the test assembly rather than in the working directory.
        /// </summary>
        internal static string DataDir => Path.Combine(AppContext.BaseDirectory, "Data", "Config");

        /// <summary>Bundled resources under "Data", then the loose files of one mod folder.</summary>
        internal static ConfigManager Load()
        {
            // Resources.Folder is static, so it is set before the manager is built; otherwise the
            // manager would read bundled resources from wherever the last caller pointed it.
            Resources.Folder = Path.Combine(DataDir, "Resources");
            // The search paths are applied in array order with the mod folder last; the first test
            // relies on this, because later paths override earlier ones.
            return new ConfigManager(new[] { "units", "values" }, new[] { "texts" }, new[] { "Data", Path.Combine(DataDir, "Mod") });
        }

        internal static void Connect(ConfigManager manager)
        {
            var gameConfig = new GameConfig(manager);
            Action handler = () => GameSpecificConnector._gameConfig = gameConfig;
            // Clearing the cached config forces the GameConfig getter to raise onConfigRequired
            // instead of returning a value left behind by an earlier call.
            GameSpecificConnector._gameConfig = null;
            GameSpecificConnector.onConfigRequired += handler;
            // The getter must return exactly the instance the handler stored, which proves the
            // event ran and its result was kept.
            Assert.Same(gameConfig, GameSpecificConnector.GameConfig);
            // The event is static, so the handler is removed here; otherwise every later Connect
            // call would also re-run this handler.
            GameSpecificConnector.onConfigRequired -= handler;
        }

        /// <summary>What the action writes to the stand-in's log (the console).</summary>
        internal static string CaptureLog(Action action)
        {
            // The previous writer is kept so it can be put back even if the action throws.
            var old = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a failing action cannot leave Console.Out redirected for
                // every later test.
                Console.SetOut(old);
            }
            return log.ToString();
        }

        /// <summary>
        /// The texts are merged in argument order, and a later text overrides earlier ones key by
        /// key, as the test at EntriesApplyInTextOrderAndLaterTextsWin shows.
        /// </summary>
        private static ConfigEntity Parse(params string[] json) => JsonConfigParser.ParseConfig(json);

        [Fact]
        public void ConfigFilesLoadInPathOrderWithFinalConfigLast()
        {
            var manager = Load();
            var config = manager.config;
            Assert.Equal("final", config.GetValue<string>("source"));
            Assert.Equal(12, config.GetValue<int>("unit.entity.soldier.hp"));
            Assert.Equal(6, config.GetValue<int>("unit.entity.archer.hp"));
            // Texts merge per key: the mod replaces the knight's name, while the soldier's name
            // from the base texts survives.
            Assert.Equal("Mod Knight", manager.texts.GetValue<string>("unit.knight.name"));
            Assert.Equal("Soldier", manager.texts.GetValue<string>("unit.soldier.name"));
            // Objects in a list become child entities.
            var waves = config.GetValue<List<ConfigEntity>>("waves");
            // Each object in a JSON list becomes a child entity whose ConfigPath is the list key
            // plus its index.
            Assert.Equal(new[] { "waves[0]", "waves[1]" }, waves.Select(x => x.ConfigPath));
            Assert.Equal((3, "archer"), (waves[0].GetValue<int>("count"), waves[1].GetValue<string>("unit")));
            // GetModConfigs reads only the folders it is given. Its source is "mod" and it has no
            // archer, so the archer in the merged config came from another path.
            var mod = manager.GetModConfigs(new[] { Path.Combine(DataDir, "Mod") });
            Assert.Equal("mod", mod.GetValue<string>("source"));
            Assert.False(mod.HasPath("unit.entity.archer"));
        }

        [Fact]
        public void TypedValuesAreParsedFromConfig()
        {
            var v = Load().config.GetChild("values");
            // Two hex digits per channel are divided by 255, so a channel of 128 compares against
            // 128 / 255f rather than 0.5.
            Assert.Equal(new Color(1, 128 / 255f, 0, 128 / 255f), v.GetValue<Color>("hex"));
            Assert.Equal(new Color(1, 0, 0, 1), v.GetValue<Color>("rgb"));
            Assert.Equal(new GridPosition(3, 4), v.GetValue<GridPosition>("grid"));
            var world = v.GetValue<WorldPosition>("world");
            Assert.Equal((1.5f, 2f), (world.x, world.y));
            Assert.Equal(new Vector3(1, 2, 3), v.GetValue<Vector3>("vec"));
            var range = v.GetValue<RangeValue>("range");
            var single = v.GetValue<RangeValue>("single");
            // A range written with two ends has single false; one written as a single number has
            // single true, and that number lands in max.
            Assert.Equal((2f, 4f, false, 5f, true), (range.min, range.max, range.single, single.max, single.single));
            Assert.Equal(MyModInfo.Visibility.Friends, v.GetValue<MyModInfo.Visibility>("visibility"));
            Assert.Equal(new[] { "a", "c" }, v.GetValue<HashSet<string>>("set"));
            Assert.Equal(new Dictionary<string, int> { ["x"] = 1, ["y"] = 2 }, v.GetValue<Dictionary<string, int>>("dict"));
            Assert.Equal(new[] { 1, 2, 3 }, ConfigUtils.ParseArray<int>(v, "array"));
            Assert.Equal(7f, ConfigUtils.ParseMultiNumber(v, "multi"));
            // Both size and speed are read against a base of 10 with a default of 0. The float
            // result is compared to 4 decimal places, and the int overload of the same key gives
            // 3.
            Assert.Equal(3f, v.GetFloatAbsOrRel("size", 10, 0), 4);
            Assert.Equal(3, v.GetIntAbsOrRel("size", 10, 0));
            Assert.Equal(4f, v.GetFloatAbsOrRel("speed", 10, 0));
            // The growing value evaluated at step 12 yields 30.
            Assert.Equal(30f, v.GetValue<StepGrowingValue>("growth").GetValue(12));
        }

        [Fact]
        public void EntriesApplyInTextOrderAndLaterTextsWin()
        {
            // The key "z" appears twice in the first text, and its later value 3 wins. In the
            // second text the dotted key "a.k" reaches into child "a" and sets k to 5.
            var config = Parse("""{ "z": 1, "a": { "k": 1 }, "m": 2, "z": 3 }""", """{ "m": 4, "a.k": 5 }""");
            // Plain values keep the text order; child entities come after them.
            Assert.Equal(new[] { "z", "m", "a" }, config.ChildNames);
            // Overall z = 3 from the same text, m = 4 from the second text, and a.k = 5 from the
            // dotted key.
            Assert.Equal((3, 4, 5), (config.GetValue<int>("z"), config.GetValue<int>("m"), config.GetValue<int>("a.k")));
        }

        [Fact]
        public void ParentsComeBeforeOwnEntriesWhichMayDeleteOrReset()
        {
            // Parents can be listed as a comma-separated string or as an array. The unknown parent
            // "missing" does not stop the two known ones from being applied.
            var config = Parse("""
                { "base": { "hp": 1, "speed": 2, "tags": { "a": true } },
                  "extra": { "armor": 3 },
                  "unit": { "parents": "base,extra,missing", "hp": 5, "speed": null, "tags": { "b": true } },
                  "elite": { "parents": ["unit"], "~!tags": { "c": true } } }
                """);
            var unit = config.GetChild("unit");
            // hp 5 is the unit's own value over the parent's 1, and armor 3 comes from the second
            // parent, "extra".
            Assert.Equal((5, 3), (unit.GetValue<int>("hp"), unit.GetValue<int>("armor")));
            // An explicit null removes a key that was inherited from a parent.
            Assert.False(unit.HasPath("speed"));
            // A child object is merged with the inherited one, giving a and b, rather than
            // replacing it.
            Assert.Equal(new[] { "a", "b" }, ConfigUtils.ParseSet(unit, "tags"));
            var elite = config.GetChild("elite");
            Assert.Equal(5, elite.GetValue<int>("hp"));
            // The "~!" prefix replaces the inherited tags outright, so only c remains. hp 5 passes
            // through two levels, from base by way of unit.
            Assert.Equal(new[] { "c" }, ConfigUtils.ParseSet(elite, "tags"));
        }

        [Fact]
        public void BrokenTextsAndValuesAreLoggedAndFallBack()
        {
            ConfigEntity config = null;
            // The second text is not valid JSON. It is logged with its own text and skipped, and
            // the texts on either side of it still apply.
            var log = CaptureLog(() => config = Parse("""{ "a": 1 }""", "{ broken", """{ "b": "x", "l": [ { "k": 1 }, 7 ] }"""));
            Assert.Contains("{ broken", log);
            // The non-object list item is reported by its path l[1] and dropped, which leaves one
            // entity in l.
            Assert.Contains("non-object value: l[1]", log);
            Assert.Equal(1, config.GetValue<int>("a"));
            Assert.Single(config.GetValue<List<ConfigEntity>>("l"));
            // "b" holds the string "x", which does not read as an int, so the given default 7 is
            // returned.
            Assert.Equal(7, config.GetValueOrDefault("b", 7));
            // GetValue on a missing key gives the type's default, 0, and does not throw.
            Assert.Equal(0, config.GetValue<int>("missing"));
        }
    }
}
