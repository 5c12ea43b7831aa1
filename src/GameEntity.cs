using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// An IGameEntity is any object in the game that contains IGameComponent instances,
    /// and can be broken down into them for saving, simulation and restoring.
    /// </summary>
    public interface IGameEntity
    {
        GameEntity ThisEntity { get; }
    }

    public interface IGameComponent
    {
        /// <summary>
        /// A pointer to the actual object implementing this interface,
        /// to differentiate from subclasses of IGameEntity 
        /// </summary>
        GameComponent ThisComponent { get; }
        GameEntity ContainingEntity { get; }
        bool IsNonSerialized { get; }

        event Action onThisComponentRemoved;
    }

    public class GameEntity : IGameEntity
    {
        public Action<GameComponent> onChildComponentAdded;
        public Action<GameComponent> onChildComponentRemoved;

        protected GameEntityState state;
        protected Dictionary<uint, GameComponent> components;

        public GameEntity ThisEntity => this;
        public uint EntityId => state.id;
        /// <summary>
        /// Used for giving IDs to stateless components. Stateless components will get
        /// ids that go backwards from uint.MaxValue - 1.
        /// </summary>
        protected uint uncachedComponentIds = uint.MaxValue - 1;

        /// <summary>
        /// A null state becomes a non-serialized one. Components that fail to build are logged and
        /// removed from the state, so loading continues.
        /// </summary>
        public GameEntity(GameEntityState state)
        {
            if(state == null)
            {
                state = new NonSerializedComponentState();
            }
            this.state = state;
            components = new Dictionary<uint, GameComponent>();
            if (state.components != null)
            {
                // The loop runs over a copy because failing entries are removed from the
                // dictionary during it.
                foreach (var pair in state.components.ToArray())
                {
                    try
                    {
                        CacheComponent(pair.Value);
                    }
                    catch (Exception e)
                    {
                        Utils.LogException("Error caching component. Removing. Type: " + pair.Value.GetType().Name);
                        Debug.LogException(e);
                        state.components.Remove(pair.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a stateless component to an Entity by caching the object, but not
        /// adding a corresponding state to the entity state.
        /// </summary>
        /// <returns>null if something went wrong, the component otherwise.</returns>
        /// <param name="component">Component.</param>
        public virtual GameComponent AddStatelessComponent(GameComponent component)
        {
            // Stateless ids count down from MaxValue-1 so they don't collide with saved ids
            // counting up from nextComponentId. This writes into the component's state.
            component.state.id = uncachedComponentIds--;
            return CacheComponent(component);
        }

        /// <summary>
        /// Adds a component to an Entity.
        /// </summary>
        /// <returns>null if something went wrong, the component otherwise.</returns>
        /// <param name="componentState">State.</param>
        public virtual GameComponent AddComponent(GameComponentState componentState)
        {
            // The state is recorded before the live component is created.
            state.AddComponentState(componentState);
            return CacheComponent(componentState);
        }

        public void RemoveComponent(GameComponent component)
        {
            if(!component.IsNonSerialized)
            {
                // Serialized components are removed from the saved state by their id.
                state.components?.Remove(component.EntityId);
            }
            UncacheComponent(component);
        }

        public T GetComponentOfType<T>()
        {
            return GetComponentsOfType<T>().FirstOrDefault();
        }

        public IEnumerable<T> GetComponentsOfType<T>()
        {
            return components.Values.Where(x => x is T).Cast<T>();
        }

        public T GetComponentById<T>(uint id)
        {
            // Returns default when the id is missing or the component is not of type T.
            var component = components.GetOrDefault(id);
            if (component is T)
            {
                return (T)(object)component;
            }
            return default;
        }

        public IEnumerable<GameComponent> GetComponents()
        {
            return components.Values;
        }

        /// <summary>
        /// Should be invoked when the entity is destroyed from the game, so that the
        /// entity can clean up all registered callbacks. 
        /// </summary>
        public void ObjectDestroyed()
        {
            // Works on a copy because UncacheComponent removes from the dictionary.
            foreach (var component in components.Values.ToList())
            {
                UncacheComponent(component);
            }
        }

        protected virtual GameComponent CacheComponent(GameComponentState componentState)
        {
            var comp = componentState.CreateComponent(this);
            return CacheComponent(comp);
        }

        protected virtual GameComponent CacheComponent(GameComponent comp)
        {
            // A null component, such as one whose CreateComponent returned null, is not cached and
            // no event fires.
            if (comp != null)
            {
                // Keyed by id, so a duplicate id replaces the earlier component without any
                // removal event.
                components[comp.EntityId] = comp;
                onChildComponentAdded?.Invoke(comp);
            }
            return comp;
        }

        protected virtual void UncacheComponent(GameComponent component)
        {
            // Removes first, then notifies the component and then the entity listeners.
            components.Remove(component.EntityId);
            component.ComponentRemoved();
            onChildComponentRemoved?.Invoke(component);
        }

        protected uint GetNextComponentId()
        {
            return state.nextComponentId++;
        }
    }
}
