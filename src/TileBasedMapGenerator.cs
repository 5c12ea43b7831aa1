/*
 * Runs configured map generation steps that share one string-keyed data store. The generator
 * constructor reads the "steps" config children, resolves each named class by reflection and
 * builds it with the generator and its own config. GenerateMap then seeds randomness and runs the
 * steps in list order. Steps exchange results only through SetData and GetData, so a step that
 * reads a key depends on an earlier step having written it. Perlin maps, for example, are later
 * rounded, reshaped around an anchor or turned into terrain id grids. Terrain names become integer
 * ids through one IdMapper shared under "~terrain-ids".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Raised during map generation; the islands step catches it and retries.
    /// </summary>
    public class MapGenException: Exception
    {
        public MapGenException(string text): base(text)
        {
        }
    }

    public class TileBasedMapGenerator
    {
        /// <summary>
        /// Map size in tiles, taken from the "size" config entry together with sizeRef.
        /// </summary>
        public GridPosition size;
        /// <summary>
        /// Scale reference that is also applied to Perlin frequencies and to the center-tweak
        /// anchor.
        /// </summary>
        public float sizeRef;
        protected ConfigEntity genConfig;
        protected List<TileMapGenStep> steps;
        /// <summary>
        /// Shared store for every step's inputs and outputs, keyed by name.
        /// </summary>
        protected Dictionary<string, object> data;
        public TypesManager TypesManager { get; protected set; }


        public TileBasedMapGenerator(ConfigEntity genConfig, int sizeRef, List<Type> namespaceTypes, TypesManager typesManager)
        {
            this.genConfig = genConfig;
            this.sizeRef = sizeRef;
            size = ConfigUtils.GetGridFromFloatAndMul(genConfig, "size", sizeRef);
            steps = new List<TileMapGenStep>();
            data = new Dictionary<string, object>();
            TypesManager = typesManager;
            Debug.Log("Map Size: " + size);

            // The step base type is appended, so its own namespace is always searched last; this
            // changes the caller's list.
            namespaceTypes.Add(typeof(TileMapGenStep));
            var stepConfigs = genConfig.GetChild("steps");
            foreach (string stepConfigName in stepConfigs.ChildNames)
            {
                var stepConfig = stepConfigs.GetChild(stepConfigName);

                // Entries without a class name are skipped without any log.
                var className = stepConfig.GetValueOrDefault(InfraConfigConstants.PropertyClass, (string)null);
                if (!string.IsNullOrEmpty(className))
                {
                    object[] args = new object[] { this, stepConfig };
                    try
                    {
                        Type t = null;
                        for(int i = 0; i < namespaceTypes.Count; i++)
                        {
                            string nmspace = namespaceTypes[i].Namespace;
                            string assemblyName = namespaceTypes[i].Assembly.FullName;
                            // An assembly-qualified name (namespace, dot, class name, comma,
                            // assembly full name) lets Type.GetType find types outside this
                            // assembly; the first namespace that resolves wins.
                            string target = nmspace + "." + className + ", " + assemblyName;
                            t = Type.GetType(target);
                            if (t != null)
                            {
                                break;
                            }
                            Debug.Log("Can't find type: " + target);
                        }
                        // An unresolved name is logged and its step is left out, so generation
                        // still runs with the remaining steps.
                        if (t == null)
                        {                            
                            Debug.LogException(new LoggedException($"Can't find type: {className}"));
                            continue;
                        }
                        // Activator picks the constructor taking (TileBasedMapGenerator,
                        // ConfigEntity), which every step class needs. Steps are constructed here,
                        // before any seed is set.
                        TileMapGenStep instance = Activator.CreateInstance(t, args) as TileMapGenStep;
                        steps.Add(instance);
                    }
                    catch (Exception ex)
                    {
                        // A missing constructor or one that throws ends up here; the step is
                        // logged and dropped.
                        Debug.LogException(ex);
                        Debug.LogErrorFormat("Error instantiating object of type: {0} from base type {1}", className, nameof(TileMapGenStep));
                    }
                }
            }
        }

        public GeneratedData GenerateMap(int seed)
        {
            // A seed of 0 means pick one at random; the chosen seed is logged next, so the run can
            // be repeated by passing it back in.
            if (seed == 0) seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            Debug.Log($"Starting map gen. Seed: {seed}");
            Utils.SetRandomSeed(seed);
            // Steps run in config order, and each one is timed in the profiler under its StepId.
            foreach (var step in steps)
            {
                Debug.LogFormat("Performing gen step: {0}", step.StepId);
                Utils.StartProfiler("Mapgen step: " + step.StepId);
                step.PerformStep();
                Utils.EndProfiler();
            }
            // The returned object wraps this generator's own dictionary, not a copy, so it also
            // holds internal keys such as "~terrain-ids".
            return new GeneratedData(data);
        }

        /// <summary>
        /// defFunc runs only when the key is missing, and its value is not stored. The cast throws
        /// if the stored object is not a T.
        /// </summary>
        public T GetDataOrDefaultFunc<T>(string key, Func<T> defFunc)
        {
            return (T)(data.ContainsKey(key) ? data[key] : defFunc());
        }

        public T GetDataOrDefault<T>(string key, T def)
        {
            return (T)(data.ContainsKey(key) ? data[key] : def);
        }

        public T GetData<T>(string key)
        {
            // A missing key yields default(T): null for reference types and 0 for numbers.
            return (T)(data.ContainsKey(key) ? data[key] : default(T));
        }

        public void SetData(string key, object val)
        {
            data[key] = val;
        }

        /// <summary>
        /// Uses the set stored under "~~city-positions~~" when a step has set one. Otherwise it
        /// builds a fresh square of (2h+1) by (2h+1) tiles around the map center on each call and
        /// does not store it. Example: half-size 2 on a 64x64 map gives x and y from 30 to 34, 25
        /// tiles.
        /// </summary>
        public HashSet<GridPosition> GetCityPositions()
        {
            int halfCitySize = genConfig.GetValue<int>("city-halfsize");
            var result = GetDataOrDefault<HashSet<GridPosition>>("~~city-positions~~", null);
            if (result == null)
            {
                result = new HashSet<GridPosition>();
                var center = new GridPosition(this.size.x / 2, this.size.y / 2);
                for (int x = -halfCitySize; x <= halfCitySize; x++)
                {
                    for (int y = -halfCitySize; y <= halfCitySize; y++)
                    {
                        int posX = x + center.x;
                        int posY = y + center.y;
                        result.Add(new GridPosition(posX, posY));
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Base for every configured step; subclasses need a public (TileBasedMapGenerator,
    /// ConfigEntity) constructor so the generator can build them by reflection.
    /// </summary>
    public abstract class TileMapGenStep
    {
        public TileBasedMapGenerator gen;
        protected ConfigEntity config;
        /// <summary>
        /// The step's config key, used in logs and profiler labels.
        /// </summary>
        public string StepId => config?.Key;
        protected TypesManager TypesManager => gen.TypesManager;


        public TileMapGenStep(TileBasedMapGenerator gen, ConfigEntity config)
        {
            this.gen = gen;
            this.config = config;
        }

        public abstract void PerformStep();

        protected virtual int GetGeneratorTerrainId(string terrain)
        {
            var mapper = GetTerrainMapper();
            return mapper.GetObjId(terrain);
        }

        protected virtual string GetTerrainFromGeneratorId(int terrainId)
        {
            var mapper = GetTerrainMapper();
            return mapper.GetObjFromId(terrainId);
        }

        /// <summary>
        /// Creates the terrain id mapper on first use and stores it, so every step turns the same
        /// terrain name into the same id. Steps that resolve terrains in their constructor create
        /// it before GenerateMap runs.
        /// </summary>
        protected virtual IdMapper<string> GetTerrainMapper()
        {
            var mapper = gen.GetDataOrDefault<IdMapper<string>>("~terrain-ids", null);
            if (mapper == null)
            {
                mapper = new IdMapper<string>();
                gen.SetData("~terrain-ids", mapper);
            }
            return mapper;
        }
    }

    /// <summary>
    /// Makes named Perlin layers and weighted blends of them; each result is also stored normalized
    /// under its name plus "-norm".
    /// </summary>
    public class TileMapGenStepGeneratePerlin: TileMapGenStep
    {
        protected RandomGenerator random;
        protected Dictionary<string, float> mapFrequencies;
        protected Dictionary<string, Dictionary<string, float>> combineWeights;

        public TileMapGenStepGeneratePerlin(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
        {
            // The shared instance is the one GenerateMap seeds, so the noise follows the seed.
            random = config.HasChild("randomgen") ? gen.GetData<RandomGenerator>(config.GetValue<string>("randomgen")) : RandomGenerator.Instance;
            // rawmaps maps a layer name to a frequency; combinedmaps maps each output name to a
            // set of layer-name weights.
            mapFrequencies = ConfigUtils.ParseDictionary<float>(config, "rawmaps");
            combineWeights = new Dictionary<string, Dictionary<string, float>>();
            if (config.HasChild("combinedmaps"))
            {
                var cm = config.GetChild("combinedmaps");
                foreach (var key in cm.ChildNames)
                {
                    combineWeights[key] = ConfigUtils.ParseDictionary<float>(cm, key);
                }
            }
        }

        public override void PerformStep()
        {
            int sizeX = gen.size.x;
            int sizeY = gen.size.y;

            foreach (var layerFreq in mapFrequencies)
            {
                // Frequency is multiplied by sizeRef, so a larger sizeRef packs more noise
                // features into the map.
                gen.SetData(layerFreq.Key, PerlinGenerator.GeneratePerlinMap(sizeX, sizeY, layerFreq.Value * gen.sizeRef, random));
                gen.SetData(layerFreq.Key + "-norm", PerlinGenerator.NormalizeMap(sizeX, sizeY,
                    gen.GetData<float[,]>(layerFreq.Key)));
            }

            foreach (var mapWeights in combineWeights)
            {
                var layerWeights = mapWeights.Value;
                // Layer names are looked up in the shared store, so weights can name raw maps,
                // their "-norm" versions or maps written by earlier steps.
                gen.SetData(mapWeights.Key, PerlinGenerator.CombineMaps(sizeX, sizeY, layerWeights, (x) => gen.GetData<float[,]>(x)));
                gen.SetData(mapWeights.Key + "-norm", PerlinGenerator.NormalizeMap(sizeX, sizeY,
                    gen.GetData<float[,]>(mapWeights.Key)));
            }
        }
    }

    /// <summary>
    /// Quantizes float maps into steps+1 evenly spaced levels from 0 to 1, reading each "maps" key
    /// and writing to its paired value key.
    /// </summary>
    public class TileMapGenStepRoundPerlin : TileMapGenStep
    {
        protected RandomGenerator random;
        protected Dictionary<string, string> maps;

        protected int steps;

        public TileMapGenStepRoundPerlin(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
        {
            maps = ConfigUtils.ParseDictionary<string>(config, "maps");
            steps = config.GetValue<int>("steps");
        }

        public override void PerformStep()
        {
            foreach (var mapPair in maps)
            {
                float[,] inMap = gen.GetData<float[,]>(mapPair.Key);
                float[,] outMap = new float[inMap.SizeX(), inMap.SizeY()];
                for (int x = 0; x < inMap.SizeX(); x++)
                {
                    for (int y = 0; y < inMap.SizeY(); y++)
                    {
                        // Example with steps 4: 0.5 gives floor(2.5)/4 = 0.5, 0.9 gives 4/4 = 1,
                        // and 1.0 gives 5/4, which is clamped to 1.
                        outMap[x, y] = Mathf.Clamp(Mathf.Floor(inMap[x, y] * (steps + 1)) / steps, 0, 1);
                    }
                }
                gen.SetData(mapPair.Value, outMap);
            }
        }
    }

    /// <summary>
    /// Turns float maps into a terrain id grid. For each tile, the first rule in config order whose
    /// inclusive min-max range holds the tile's value in that rule's map sets the terrain. Tiles
    /// that match no rule get the default.
    /// </summary>
    public class TileMapGenTerrainsFromPerlin : TileMapGenStep
    {
        protected class GenRule
        {
            public string mapName;

            public float min;

            public float max;

            public int terrainId;

            public GenRule(string mapName, float min, float max, int terrainId)
            {
                this.mapName = mapName;
                this.min = min;
                this.max = max;
                this.terrainId = terrainId;
            }
        }
        protected RandomGenerator random;
        protected int defaultTerrain;
        protected string resultName;
        protected List<GenRule> rules = new List<GenRule>();

        public TileMapGenTerrainsFromPerlin(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
        {
            rules = new List<GenRule>();
            var rulesConfigs = config.GetChild("rules").GetChildEntities();
            foreach (ConfigEntity ruleConfig in rulesConfigs)
            {
                float min = ruleConfig.GetValue<float>("min");
                float max = ruleConfig.GetValue<float>("max");
                string terrainStr = ruleConfig.GetValue<string>("terrain");
                string mapName = ruleConfig.GetValue<string>("map");
                // Terrain ids are resolved at construction, which registers the names in the
                // shared mapper before any step runs.
                int terrain = GetGeneratorTerrainId(terrainStr);
                rules.Add(new GenRule(mapName, min, max, terrain));
            }
            defaultTerrain = GetGeneratorTerrainId(config.GetValue<string>("default"));
            resultName = config.GetValue<string>("result");
        }

        public override void PerformStep()
        {
            var map = new int[gen.size.x, gen.size.y];
            for (int x = 0; x < gen.size.x; x++)
            {
                for (int y = 0; y < gen.size.y; y++)
                {
                    bool handled = false;
                    foreach (var rule in rules)
                    {
                        float ruleMapVal = gen.GetData<float[,]>(rule.mapName)[x, y];
                        if (ruleMapVal >= rule.min && ruleMapVal <= rule.max)
                        {
                            map[x, y] = rule.terrainId;
                            handled = true;
                            break;
                        }
                    }

                    if (!handled)
                    {
                        map[x, y] = defaultTerrain;
                    }
                }
            }
            gen.SetData(resultName, map);
        }
    }

    /// <summary>
    /// Pulls float maps toward a target value around an anchor. Tiles within full-distance get the
    /// target, tiles beyond full-distance plus fade-range keep their value, and tiles in between
    /// are blended linearly.
    /// </summary>
    public class TileMapGenTweakCenter : TileMapGenStep
    {
        protected RandomGenerator random;

        protected Dictionary<string, string> maps;

        protected int fullDistance;

        protected int fadeRange;

        protected float targetVal;

        protected GridPosition anchorPosition;

        public TileMapGenTweakCenter(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
        {
            maps = ConfigUtils.ParseDictionary<string>(config, "maps");
            fullDistance = config.GetValue<int>("full-distance");
            fadeRange = config.GetValue<int>("fade-range");
            targetVal = config.GetValue<float>("target-value");
            anchorPosition = ConfigUtils.GetGridFromFloatAndMul(config, "anchorposition", gen.sizeRef);
        }

        public override void PerformStep()
        {
            // Distances are compared squared, so a square root is taken only in the fade band.
            int fullDistanceSq = fullDistance * fullDistance;
            var distToFade = fadeRange + fullDistance;
            int distToFadeSq = distToFade * distToFade;
            foreach (var mapPair in maps)
            {
                float[,] inMap = gen.GetData<float[,]>(mapPair.Key);
                float[,] outMap = new float[inMap.SizeX(), inMap.SizeY()];
                for (int x = 0; x < inMap.SizeX(); x++)
                {
                    for (int y = 0; y < inMap.SizeY(); y++)
                    {
                        int distX = x - anchorPosition.x;
                        int distY = y - anchorPosition.y;
                        int distSq = distX * distX + distY * distY;
                        float currentVal = inMap[x, y];
                        if (distSq > distToFadeSq)
                        {
                            outMap[x, y] = currentVal;
                        } else if (distSq < fullDistanceSq)
                        {
                            outMap[x, y] = targetVal;
                        } else
                        {
                            // Example: full-distance 10, fade-range 5 and a tile at distance 12
                            // give a ratio of 0.4, so the result is 0.4 of the current value plus
                            // 0.6 of the target.
                            float fadeToCurrentTargetRatio = (Mathf.Sqrt(distSq) - fullDistance) / fadeRange;
                            outMap[x, y] = currentVal * fadeToCurrentTargetRatio + targetVal * (1 - fadeToCurrentTargetRatio);
                        }
                    }
                }
                gen.SetData(mapPair.Value, outMap);
            }
        }
    }

    /// <summary>
    /// Produces an open-or-blocked terrain grid from an island layout. It reuses a state stored
    /// under "~saved-islands-data~" or generates a new one.
    /// </summary>
    public class TileMapGenVoronoiIslandsMap: TileMapGenStep
    {
        protected string resultName;
        /// <summary>
        /// Holds the most recently generated islands state, shared by all instances.
        /// </summary>
        public static IslandsMap.State savedIslandMap;
        protected RandomGenerator random;
        protected string resultId;
        protected string islandmapId;
        protected string blockedTerrain;
        protected string openTerrain;


        protected ConnectedIslandsMapGenerator.Settings genSettings;

        public TileMapGenVoronoiIslandsMap(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
        {
            this.resultId = config.GetValue<string>("result");
            this.islandmapId = config.GetValueOrDefault<string>("result-islandmap", null);
            this.blockedTerrain = config.GetValue<string>("blocked-terrain");
            this.openTerrain = config.GetValue<string>("open-terrain");
            this.genSettings = new ConnectedIslandsMapGenerator.Settings(this.gen.size, config);
        }

        public override void PerformStep()
        {
            HashSet<GridPosition> cityTiles = gen.GetCityPositions();
            var islandsState = gen.GetDataOrDefault<IslandsMap.State>("~saved-islands-data~", null);
            if (islandsState != null)
            {
                Debug.Log("Loading saved islands");
            } else
            {
                var tries = 0;
                // Makes up to 5 attempts and retries only on MapGenException; continue inside a
                // do-while jumps to the tries check.
                do
                {
                    try
                    {
                        var islandsGen = new ConnectedIslandsMapGenerator(this.genSettings, cityTiles);

                        var coro = islandsGen.GenerateMap();
                        // GenerateMap returns an enumerator; stepping it to the end runs the whole
                        // generation synchronously.
                        while (coro.MoveNext()) { }

                        islandsState = new IslandsMap.State(islandsGen.map, islandsGen.GetIslandsGraph(), islandsGen.highestIslandId);
                        savedIslandMap = islandsState;
                    }catch(MapGenException ex)
                    {
                        tries++;
                        Debug.LogException(ex);
                        Debug.LogError("Exception generating map. Trying again. Attempts: " + tries);
                        continue;
                    }
                    break;
                }while (tries < 5);
            }

            if (islandmapId != null)
            {
                // Optional: exposes the islands state to later steps under the configured key.
                gen.SetData(islandmapId, islandsState);
            }
            var resultMap = new int[gen.size.x, gen.size.y];
            var blocked = GetGeneratorTerrainId(blockedTerrain);
            var open = GetGeneratorTerrainId(openTerrain);
            for(int x = 0; x < gen.size.x; x++)
            {
                for (int y = 0; y < gen.size.y; y++)
                {
                    // Negative island ids become the blocked terrain; every other id, 0 included,
                    // becomes open.
                    resultMap[x, y] = islandsState.tilesToIslandsMap[x, y] < 0 ? blocked : open;
                }
            }
            gen.SetData(resultId, resultMap);
        }
    }
}
