/*
 * Exercises mod discovery, enabling and mod-overridden sprite and texture lookup against real
 * files. The field initialisers save the current directory, Resources.Folder and
 * GameSpecificConnector._gameConfig. The constructor then points all three at a fresh temporary
 * tree and a new ModUtils. Dispose restores them, resets the static Steam stubs and deletes the
 * tree, so each test starts empty. Each test writes its JSON and PNG files through the Write and
 * Image helpers before it first reads config.ModUtils.
 */
using System;
using System.IO;
using System.Linq;
using Infrastructure;
using Steamworks;
using UnityEngine;
using Xunit;

namespace MobileBase
{
    /// <summary>
    /// Mods and mod-overridden sprites, run in a temporary current directory holding Modding/Mods,
    /// a workshop folder and a Resources folder.
    /// </summary>
    public class ModTests : IDisposable
    {
        /// <summary>
        /// A stub config whose only working part is a ModUtils created per test instance, so
        /// enabled mods and modded files from one test cannot reach another.
        /// </summary>
        private class GameConfig : IGameConfig
        {
            public ConfigManager ConfigManager => null;
            public TextsManager TextsManager => null;
            public int VersionBuildNumberInstance => 1;
            public ModUtils ModUtils { get; } = new ModUtils();
        }

        // Grey PNGs one pixel high, 1, 2 and 3 pixels wide: the width tells where an image came from.
        private static readonly string[] Png =
        {
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR42mNgAAAAAgAB5Sfe/AAAAABJRU5ErkJggg==",
            "iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAAAAADRSSBWAAAAC0lEQVR42mNgYAAAAAMAASsJTYQAAAAASUVORK5CYII=",
            "iVBORw0KGgoAAAANSUhEUgAAAAMAAAABCAAAAAA+i0toAAAADElEQVR42mNgYGAAAAAEAAHI6uv5AAAAAElFTkSuQmCC",
        };

        /// <summary>
        /// Field initialisers run before the constructor body, so these three capture the old
        /// values before the constructor overwrites them.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string oldResources = Resources.Folder;
        private readonly IGameConfig oldConfig = GameSpecificConnector._gameConfig;
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own temporary folder.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("mods").FullName;
        private readonly GameConfig config = new GameConfig();

        public ModTests()
        {
            // Mod paths are read relative to this directory; the check on the Plain config
            // combines ModUtils.ModFolder without the root and still finds the file under it.
            Environment.CurrentDirectory = root;
            Resources.Folder = Path.Combine(root, "Resources");
            GameSpecificConnector._gameConfig = config;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            Resources.Folder = oldResources;
            GameSpecificConnector._gameConfig = oldConfig;
            // The Steam stubs are static and would otherwise carry subscriptions and the
            // initialised flag into the next test.
            SteamManager.Initialized = false;
            SteamUGC.ClearSubscribedItems();
            // The folder is deleted last, after the current directory has been moved off it.
            Directory.Delete(root, true);
        }

        /// <summary>Writes a file under the root, making its folders; null text makes only the folders.</summary>
        private void Write(string path, string text)
        {
            // The parent folder is created even when text is null, which is how an empty mod
            // folder such as Plain is made.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path)));
            if (text != null) File.WriteAllText(Path.Combine(root, path), text);
        }

        private void Image(string path, int width)
        {
            Write(path, null);
            // width picks Png[width - 1], so it must be 1, 2 or 3.
            File.WriteAllBytes(Path.Combine(root, path), Convert.FromBase64String(Png[width - 1]));
        }

        private MyModInfo Mod(string title) => config.ModUtils.ModList.Single(x => x.title == title);

        private static int Width(Sprite sprite) => sprite.texture.width;

        [Fact]
        public void LocalAndWorkshopModsAreListedAndEnabled()
        {
            // visibility 0 comes back as Public, and the tags string "a, b" is split and trimmed
            // into two tags.
            Write("Modding/Mods/Alpha/ModConfig.json", "{\"title\": \"Alpha Mod\", \"desc\": \"d\", \"uid\": 42, \"visibility\": 0, \"creator\": \"me\", \"tags\": \"a, b\"}");
            Image("Modding/Mods/Alpha/preview.png", 2);
            // A mod folder with no config is still listed under its folder name, with uid 0,
            // Private and no image, and a "{}" config file is written into it.
            Write("Modding/Mods/Plain/x", null);
            Write("Workshop/100/ModConfig.json", "{\"title\": \"Copy\", \"uid\": 42}");
            Write("Workshop/101/ModConfig.json", "{\"title\": \"Shop\", \"uid\": 7}");
            Write("Workshop/102/ModConfig.json", "{\"title\": \"Not installed\"}");
            // Item 102 gets a different third argument from items 100 and 101 and is left out of
            // the mod list.
            SteamUGC.AddSubscribedItem(100, Path.Combine(root, "Workshop/100"), 5);
            SteamUGC.AddSubscribedItem(101, Path.Combine(root, "Workshop/101"), 5);
            SteamUGC.AddSubscribedItem(102, Path.Combine(root, "Workshop/102"), 1);
            SteamManager.Initialized = true;

            ModUtils mods = config.ModUtils;
            // Sorted, so the order does not matter here; "Copy" is missing because its uid 42
            // matches the local Alpha mod, which stays listed.
            Assert.Equal(new[] { "Alpha Mod", "Plain", "Shop" }, mods.ModList.Select(x => x.title).OrderBy(x => x));
            MyModInfo alpha = Mod("Alpha Mod"), plain = Mod("Plain"), shop = Mod("Shop");
            Assert.Equal((42ul, "d", MyModInfo.Visibility.Public, "me", 2), (alpha.uid, alpha.description, alpha.visibility, alpha.creatorName, Width(alpha.image)));
            Assert.Equal(new[] { "a", "b" }, alpha.tags);
            Assert.Equal((0ul, MyModInfo.Visibility.Private, null), (plain.uid, plain.visibility, plain.image));
            Assert.Equal("{}", File.ReadAllText(Path.Combine(ModUtils.ModFolder, "Plain", "ModConfig.json")));
            Assert.True(ModUtils.IsLocalMod(alpha));
            Assert.False(ModUtils.IsLocalMod(shop));

            // Toggling Plain twice leaves it disabled, and ActiveModTitles lists only Alpha and
            // Shop, in that order.
            mods.SetModEnabled(alpha, true);
            mods.ToggleModEnabled(shop);
            mods.ToggleModEnabled(plain);
            mods.ToggleModEnabled(plain);
            Assert.False(ModUtils.IsModEnabled(plain));
            Assert.Equal(new[] { "Alpha Mod", "Shop" }, mods.ActiveModTitles);

            // Adding the same file name twice keeps a single entry.
            mods.AddModdedFile("units.json");
            mods.AddModdedFile("units.json");
            Assert.Equal(new[] { "units.json" }, mods.currentModdedFiles);
        }

        [Fact]
        public void BadConfigSkipsModAndUidZeroIsNeverDuplicate()
        {
            // Malformed JSON and a JSON array both cause the mod to be skipped rather than failing
            // the whole list.
            Write("Modding/Mods/Broken/ModConfig.json", "{\"title\": ");
            Write("Modding/Mods/List/ModConfig.json", "[1]");
            // Zero has no title, so it is listed under its folder name; the workshop item also has
            // no uid, yet uid 0 is not treated as a duplicate, so both are listed.
            Write("Modding/Mods/Zero/ModConfig.json", "{\"uid\": 0}");
            Write("Workshop/5/ModConfig.json", "{\"title\": \"Shop\"}");
            SteamUGC.AddSubscribedItem(5, Path.Combine(root, "Workshop/5"), 4);
            SteamManager.Initialized = true;

            // The order is checked here: the local mod comes before the workshop one.
            Assert.Equal(new[] { "Zero", "Shop" }, config.ModUtils.ModList.Select(x => x.title));
        }

        [Fact]
        public void SpritesComeFromActiveModsBeforeResources()
        {
            Image("Resources/ModUnits/tank.png", 1);
            Image("Resources/ModUnits/gun.png", 1);
            Image("Resources/ModUnits/shield.png", 1);
            // The enabled mod's tank is 2 pixels wide, so a width of 2 proves the mod copy beat
            // the 1-pixel Resources copy.
            Image("Modding/Mods/On/Sprites/tank.png", 2);
            // A PNG under a .jpg name: the decoder reads the content.
            Image("Modding/Mods/On/Sprites/gun.jpg", 3);
            // Mod "Off" is never enabled, so its shield must not replace the Resources one.
            Image("Modding/Mods/Off/Sprites/shield.png", 2);
            config.ModUtils.SetModEnabled(Mod("On"), true);

            Sprite tank = Utils.GetSprite("ModUnits", "tank");
            Assert.Equal(2, Width(tank));
            // The two-argument form and the single-path form return the same cached Sprite
            // instance.
            Assert.Same(tank, Utils.GetSprite("ModUnits/tank"));
            Assert.Equal(3, Utils.GetTexture("ModUnits", "gun").width);
            // A sprite after a texture of the same path, then a texture after that sprite.
            Assert.Equal(3, Width(Utils.GetSprite("ModUnits", "gun")));
            var gun = Utils.GetTexture("ModUnits/gun");
            Assert.Equal(3, gun.width);
            // Textures are cached too, and the path form and the two-argument form share the
            // entry.
            Assert.Same(gun, Utils.GetTexture("ModUnits", "gun"));
            // The shield is 1 pixel wide, taken from Resources, because its only override sits in
            // a disabled mod.
            Assert.Equal(1, Width(SpriteManager.Instance.GetSprite("ModUnits/shield", false)));
        }

        [Fact]
        public void MissingSpriteFallsBackAndWarnsOncePerPath()
        {
            Image("Resources/ModIcons/default.png", 1);
            // Console output is captured to count warnings, and the finally block restores it so a
            // failed assertion cannot leave Console redirected.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                // "absent" falls back to "default", which is 1 pixel wide; with a null fallback
                // the call returns null.
                Assert.Equal(1, Width(Utils.GetSpriteWithFallback("ModIcons", "absent", "default")));
                Assert.Null(Utils.GetSpriteWithFallback("ModIcons", "absent", null));
            }
            finally
            {
                Console.SetOut(console);
            }
            // Two lookups of the same missing path write exactly one warning line.
            Assert.Single(log.ToString().Split('\n'), x => x.Contains("Resource not found: ModIcons/absent"));
        }
    }
}
