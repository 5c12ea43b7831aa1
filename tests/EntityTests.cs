/*
 * Defines two component states, MoraleComponentState and FxComponentState, and uses them to test
 * GameEntity's component lifecycle. MoraleComponentState is saved and is built from config;
 * FxComponentState exists only at runtime. The tests check id assignment, add and remove events, a
 * binary save and load, components that fail to build, and destruction. MoraleState builds a state
 * from a one-entry JSON config through TypeBase.CreateComponentStateFromConfig. RoundTrip imitates
 * saving and loading by serialising with BinaryFormatter and reading the result back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Infrastructure;
using MobileBase.State;
using Xunit;

namespace MobileBase.State
{
    /// <summary>The saved part of a morale component; found by the config class name plus "State".</summary>
    [Serializable]
    public class MoraleComponentState : GameComponentState
    {
        public string key;
        public int morale;

        /// <summary>
        /// Sub-components go to the base state and the config key is copied over. morale is not set
        /// here, so it starts at 0 until the component changes it.
        /// </summary>
        public MoraleComponentState(InstanceComponentData data) : base(data.subComponents)
        {
            key = data.key;
        }

        /// <summary>
        /// The entity calls this to turn a state into a live component. The component receives this
        /// same state object, so changes made through State are what gets saved.
        /// </summary>
        public override GameComponent CreateComponent(GameEntity ent) => new MoraleComponent(this, ent);
    }

    /// <summary>A runtime-only part: kept in the entity's state, left out of the save.</summary>
    [Serializable]
    public class FxComponentState : NonSerializedComponentState
    {
        /// <summary>
        /// Builds a plain GameComponent with no specialised behaviour.
        /// </summary>
        public override GameComponent CreateComponent(GameEntity ent) => new GameComponent(this, ent);
    }
}

namespace MobileBase
{
    public class MoraleComponent : GameComponent
    {
        /// <summary>
        /// A direct cast, so this throws InvalidCastException if the component was built from any
        /// other state type.
        /// </summary>
        public MoraleComponentState State => (MoraleComponentState)state;

        public MoraleComponent(GameComponentState state, GameEntity entity) : base(state, entity)
        {
        }
    }

    public class EntityTests
    {
        /// <summary>
        /// The config child is keyed "m", and that key ends up in MoraleComponentState.key.
        /// </summary>
        private static GameComponentState MoraleState() =>
            TypeBase.CreateComponentStateFromConfig(JsonConfigParser.ParseConfig(new[] { """{ "m": { "class": "MoraleComponent" } }""" }).GetChild("m"));

        private static T RoundTrip<T>(T saved)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, saved);
            // The stream is rewound so that deserialisation reads from the first byte that was
            // written.
            stream.Position = 0;
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        [Fact]
        public void ASavedEntityIsRebuiltWithItsComponentsAndIds()
        {
            var idsState = new ObjectIdsManagerState();
            var ids = new ObjectIdsManager(idsState);
            // The first id handed out by a fresh ObjectIdsManager is 0, as the loaded state's id
            // shows further down.
            var state = new GameEntityState(ids.GetNextId(), null);
            var entity = new GameEntity(state);
            var added = new List<GameComponent>();
            var removed = new List<GameComponent>();
            entity.onChildComponentAdded += added.Add;
            entity.onChildComponentRemoved += removed.Add;

            var morale = Assert.IsType<MoraleComponent>(entity.AddComponent(MoraleState()));
            morale.State.morale = 5;
            // A stateless component takes the fixed id uint.MaxValue - 1 and does not use up a
            // number from the entity's component counter.
            var aura = entity.AddStatelessComponent(new GameComponent(null, entity));
            var second = entity.AddComponent(MoraleState());
            var secondRemoved = 0;
            second.onThisComponentRemoved += () => secondRemoved++;
            entity.RemoveComponent(second);
            var fx = entity.AddComponent(new FxComponentState());

            // Component ids: morale gets 1, second gets 2, and fx gets 3. second's id is not
            // reused after it is removed.
            Assert.Equal(("m", 1u, uint.MaxValue - 1, 2u, 3u), (morale.State.key, morale.EntityId, aura.EntityId, second.EntityId, fx.EntityId));
            Assert.Equal(new[] { morale, aura, second, fx }, added);
            // Removing second raises both the entity's removed event and the component's own
            // event, each once.
            Assert.Equal((second, 1), (Assert.Single(removed), secondRemoved));
            Assert.True(aura.IsNonSerialized && fx.IsNonSerialized && !morale.IsNonSerialized);
            Assert.Same(morale, entity.GetComponentById<MoraleComponent>(1));
            // GetComponentById returns null for the stateless component, because it is not in
            // state.components.
            Assert.Null(entity.GetComponentById<MoraleComponent>(uint.MaxValue - 1));
            // Only components that have state are stored by id: the stateless one and the removed
            // one are absent, while fx is present until the state is saved.
            Assert.Equal(new[] { 1u, 3u }, state.components.Keys.OrderBy(x => x));

            var save = RoundTrip(new object[] { state, idsState });
            var loadedState = (GameEntityState)save[0];
            // The runtime-only part is left out; ids go on after the removed and skipped ones.
            Assert.Equal(new[] { 1u }, loadedState.components.Keys);
            // nextComponentId is 4 because ids 1 to 3 were all handed out.
            Assert.Equal((0u, 4u), (loadedState.id, loadedState.nextComponentId));
            var loaded = new GameEntity(loadedState);
            Assert.Equal(5, loaded.GetComponentOfType<MoraleComponent>().State.morale);
            Assert.Single(loaded.GetComponents());
            // Id 0 was taken before saving, so the restored id manager continues at 1.
            Assert.Equal(1u, new ObjectIdsManager((ObjectIdsManagerState)save[1]).GetNextId());
        }

        [Fact]
        public void APartThatFailsToBuildIsDroppedAndDestroyRemovesEveryPart()
        {
            // A bare NonSerializedComponentState cannot make a component: it is logged and removed.
            var state = new GameEntityState(9, new[] { new NonSerializedComponentState(), MoraleState() });
            var entity = new GameEntity(state);
            // Only id 2 is left, because the failed component is removed from the state during
            // entity construction.
            Assert.Equal(new[] { 2u }, state.components.Keys);
            var morale = entity.GetComponentOfType<MoraleComponent>();
            var removed = new List<GameComponent>();
            entity.onChildComponentRemoved += removed.Add;
            // Destroying the entity removes each remaining component and raises
            // onChildComponentRemoved for it.
            entity.ObjectDestroyed();
            Assert.Equal(new GameComponent[] { morale }, removed);
            Assert.Empty(entity.GetComponents());
        }
    }
}
