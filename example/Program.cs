using System;
using System.Collections.Generic;
using Infrastructure;

namespace MobileBase
{
    /// <summary>
    /// The example plays the game: it hands the library its config, texts, mods and types, generates a
    /// tile map from config with the seed given on the command line, prints it one character per
    /// tile (the islands' water over the terrains from Perlin noise), then prints the hover text of
    /// each terrain type.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int seed = args.Length > 0 ? int.Parse(args[0]) : 1;
            GameSpecificConnector.onConfigRequired += () => GameSpecificConnector._gameConfig = new GameConfig();
            TypesManager.SetInstance(new TypesManager(new TypeIdsManager(new TypeIdsManagerState())));

            var generator = new TileBasedMapGenerator(GameSpecificConnector.Config.GetChild("mapgen"), 1, new List<Type>(), TypesManager.Instance);
            var mapData = generator.GenerateMap(seed).mapData;
            var terrains = (int[,])mapData["terrain"];
            var islands = (int[,])mapData["islands"];
            var terrainIds = (IdMapper<string>)mapData["~terrain-ids"];
            int water = terrainIds.GetObjId("water");

            Console.WriteLine($"Map of seed {seed}:");
            for (int y = terrains.GetLength(1) - 1; y >= 0; y--)
            {
                var row = new char[terrains.GetLength(0)];
                for (int x = 0; x < row.Length; x++)
                {
                    row[x] = TypesManager.Instance.GetByKey<TerrainType>(terrainIds.GetObjFromId(islands[x, y] == water ? water : terrains[x, y])).Symbol;
                }
                Console.WriteLine(new string(row));
            }

            foreach (var terrain in TypesManager.Instance.GetAllEntities<TerrainType>())
            {
                Console.WriteLine();
                Console.WriteLine(terrain.Hover);
            }
        }
    }

    /// <summary>
    /// The game's config holder: config and texts from Data, the local mods, a build number.
    /// </summary>
    public class GameConfig : IGameConfig
    {
        public GameConfig()
        {
            ConfigManager = new ConfigManager(new[] { "config" }, new[] { "texts" }, new[] { "Data" });
            TextsManager = new TextsManager(ConfigManager.texts);
            ModUtils = new ModUtils();
        }

        public ConfigManager ConfigManager { get; }
        public TextsManager TextsManager { get; }
        public int VersionBuildNumberInstance => 1;
        public ModUtils ModUtils { get; }
    }

    /// <summary>
    /// A terrain from "terrain.entity.&lt;key&gt;" in config, drawn as its symbol on the map.
    /// </summary>
    public class TerrainType : TypeBase
    {
        protected override string TypeConfigKey => "terrain";

        public char Symbol => Config.GetValue<string>("symbol")[0];
    }
}
