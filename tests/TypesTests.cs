/*
 * Defines small type and component classes that the test config names, then checks TypesManager.
 * The checks cover lookups by key, id and class, ids that survive a serialization round trip of
 * the id state, aliases, tags, texts, components and hover text drawn from config, and logged
 * handling of circular and unknown classes. Setup connects freshly loaded config and installs a
 * new global TypesManager over the given id state, so each test must call it before any lookup.
 * Passing a restored state into Setup is what keeps the ids.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Infrastructure;
using Xunit;

namespace MobileBase
{
    /// <summary>The game's unit types: "unit.entity.&lt;key&gt;" in config.</summary>
    public class UnitType : TypeBase
    {
        protected override string TypeConfigKey => "unit";
        public UnitType Upgrade { get; private set; }

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            // Reads "upgrade" as a type key and builds that type, so building one type can build
            // another; this is what makes the loopA/loopB case circular. Without the key, Upgrade
            // is null.
            Upgrade = Config.GetValueOrDefault<UnitType>("upgrade", null);
        }
    }

    public class HeroUnitType : UnitType
    {
        /// <summary>
        /// Read from config on every access instead of being stored at load.
        /// </summary>
        public string Title => Config.GetValue<string>("title");
    }

    public class ArmorTypeComponent : TypeComponent
    {
        public ArmorTypeComponent(GameComponentState state, TypeEntity entity, ConfigEntity config) : base(state, entity, config)
        {
            // The description is fixed at construction from the "armor" value; for the soldier
            // this gives "Armor 3" in its hover.
            DescriptionText = "Armor " + config.GetValue<int>("armor");
        }
    }

    public class HealthInstComponent : GameComponent
    {
        public HealthInstComponent(GameComponentState state, GameEntity entity) : base(state, entity)
        {
        }

        /// <summary>
        /// This nested class is what GetComponentConfigOfType&lt;HealthInstComponent&gt; returns;
        /// it holds the component's values as read from config.
        /// </summary>
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public int max;

            public ComponentConfigData(ConfigEntity config)
            {
                max = config.GetValue<int>("max");
            }

            public override string GetDescriptionText() => "Health " + max;
        }
    }

    public class TypesTests
    {
        private static TypesManager Setup(TypeIdsManagerState state)
        {
            ConfigTests.Connect(ConfigTests.Load());
            // Replaces the global instance, so static lookups such as GetByClassAndKey also go
            // through the new manager.
            TypesManager.SetInstance(new TypesManager(new TypeIdsManager(state)));
            return TypesManager.Instance;
        }

        [Fact]
        public void TypesAreFoundByKeyIdAndClassAndKeepTheirIdsWhenRestored()
        {
            var state = new TypeIdsManagerState();
            var types = Setup(state);
            var soldier = types.GetByKey<UnitType>("soldier");
            Assert.Same(soldier, types.GetById<UnitType>(soldier.Id));
            var archer = TypesManager.GetByClassAndKey<UnitType>("UnitType", "archer");
            Assert.Same(archer, types.GetByKey<UnitType>("archer"));
            // A "class" selects the subclass; the "upgrade" value is looked up as a type by key.
            var knight = Assert.IsType<HeroUnitType>(soldier.Upgrade);
            Assert.Equal(("Mod Knight", "Sir"), (knight.Name, knight.Title));
            Assert.Equal("archer", archer.Name);
            Assert.True(types.HasEntity<UnitType>("archer"));
            var ids = types.GetAllEntities<UnitType>().ToDictionary(x => x.Key, x => x.Id);
            // The test config yields six unit types, knight among them.
            Assert.Equal(6, ids.Count);

            var stream = new MemoryStream();
            // Round-trips only the id state through BinaryFormatter; the types themselves are
            // rebuilt from config by the new manager.
            new BinaryFormatter().Serialize(stream, state);
            stream.Position = 0;
            var restored = Setup((TypeIdsManagerState)new BinaryFormatter().Deserialize(stream));
            Assert.Equal(ids["archer"], restored.GetByKey<UnitType>("archer").Id);
            // The reverse lookup from id to key works on the restored ids as well.
            Assert.Equal("knight", restored.GetKeyFromId<UnitType>(ids["knight"]));
        }

        [Fact]
        public void AnAliasGivesItsTargetsInstance()
        {
            var types = Setup(new TypeIdsManagerState());
            // "guard" names "footman", which names "soldier".
            Assert.Same(types.GetByKey<UnitType>("soldier"), types.GetByKey<UnitType>("guard"));
            // The intermediate alias is not an entity of its own.
            Assert.False(types.HasEntity<UnitType>("footman"));
        }

        [Fact]
        public void TypesTakeTagsTextsComponentsAndDescriptionsFromConfig()
        {
            var soldier = Setup(new TypeIdsManagerState()).GetByKey<UnitType>("soldier");
            Assert.Equal(("Soldier", "Holds the line"), (soldier.Name, soldier.Description));
            Assert.True(soldier.HasTag("melee"));
            var health = Assert.IsType<HealthInstComponent.ComponentConfigData>(soldier.GetComponentConfigOfType<HealthInstComponent>());
            Assert.Equal(10, health.max);
            Assert.NotNull(soldier.TypeComponents.GetComponentOfType<ArmorTypeComponent>());
            // Name, description, the health config's text and the armor component's text are
            // joined with blank lines.
            Assert.Equal("Soldier\n\nHolds the line\n\nHealth 10\n\nArmor 3", soldier.Hover);
            // The three display entries are two text widgets with a separator between them.
            Assert.Equal(new[] { "HoverWidgetTextPrefab", "DisplayBuilderSeparatorPrefab", "HoverWidgetTextPrefab" },
                soldier.GetAllComponentsDisplayBuilderData().Select(x => x.widgetPrefabName));
        }

        [Fact]
        public void ACircularConstructionGivesNullInsideTheLoop()
        {
            var types = Setup(new TypeIdsManagerState());
            UnitType loopA = null;
            // Building loopA builds loopB, whose upgrade points back to loopA while loopA is still
            // under construction; that inner lookup logs the error and gives null.
            Assert.Contains("Circular Type Construction", ConfigTests.CaptureLog(() => loopA = types.GetByKey<UnitType>("loopA")));
            Assert.Equal("loopB", loopA.Upgrade.Key);
            Assert.Null(loopA.Upgrade.Upgrade);
        }

        [Fact]
        public void UnknownTypeAndComponentClassesAreLoggedAndSkipped()
        {
            var types = Setup(new TypeIdsManagerState());
            UnitType ghost = null;
            var log = ConfigTests.CaptureLog(() => ghost = types.GetByKey<UnitType>("ghost"));
            // Both unknown component class names appear in the log under the MobileBase namespace.
            Assert.Contains("MobileBase.NoSuchComponent,", log);
            Assert.Contains("MobileBase.NoSuchTypeComponent,", log);
            // The unknown type class falls back to a loaded UnitType.
            Assert.Contains("Error instantiating object of type: MobileBase.NoSuchUnitType", log);
            // The unknown components are skipped, so both lists end up empty.
            Assert.Empty(ghost.componentsConfigs);
            Assert.Empty(ghost.TypeComponents.GetComponents());
        }
    }
}
