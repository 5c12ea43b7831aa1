/*
 * A component is itself a GameEntity built from its own state, so it can hold nested components,
 * and it keeps a reference to the entity that contains it. GameComponentState is the serialized
 * form that creates the matching component for a given entity. GameEntity calls ComponentRemoved
 * when it uncaches a component, which raises onThisComponentRemoved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    public class GameComponent : GameEntity, IGameComponent
    {
        protected GameEntity entity;

        public GameComponent ThisComponent => this;
        public GameEntity ContainingEntity => entity;
        /// <summary>
        /// A NaN-free marker: a NonSerializedComponentState state is why GameEntity.RemoveComponent
        /// leaves the entity state's component list untouched for this component.
        /// </summary>
        public bool IsNonSerialized => state is NonSerializedComponentState;

        public event Action onThisComponentRemoved;

        public GameComponent(GameComponentState state, GameEntity entity) : base(state)
        {
            this.entity = entity;
        }

        public virtual void ComponentRemoved()
        {
            onThisComponentRemoved?.Invoke();
        }
    }

    [Serializable]
    public abstract class GameComponentState : GameEntityState
    {
        /// <summary>
        /// uint.MaxValue is passed as the id; GameEntity.AddStatelessComponent overwrites it with
        /// ids counting down from uint.MaxValue - 1.
        /// </summary>
        protected GameComponentState(List<GameComponentState> components) : base(uint.MaxValue, components)
        {
        }

        public abstract GameComponent CreateComponent(GameEntity ent);
    }
}
