/*
 * Holds the saveable state of a game entity: an id and a dictionary of component states, each
 * given an increasing id when added. The dictionary is marked NonSerialized, so serialization
 * callbacks copy the states that should be saved into two parallel arrays before writing, clear
 * them afterwards, and rebuild the dictionary from them after reading. The file also defines a
 * component state that is never saved, a base component for type entities, and a component state
 * that builds its component by reflection from a class name in configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// components stays null until the first AddComponentState, because InstantiateAndSet creates
    /// the dictionary on first use.
    /// </summary>
    [Serializable]
    public class GameEntityState
    {
        public uint id;
        /// <summary>
        /// Next id to hand out; it starts at 1 and is saved, so ids stay unique across a save and
        /// load.
        /// </summary>
        public uint nextComponentId;
        [NonSerialized]
        public Dictionary<uint, GameComponentState> components;
        
        /// <summary>
        /// Filled only around serialization, holding ids and states in matching order.
        /// </summary>
        private GameComponentState[] _componentsSerialized;
        private uint[] _ids;

        public virtual bool ShouldSave => true;

        public GameEntityState(uint id, IEnumerable<GameComponentState> components)
        {
            this.id = id;
            nextComponentId = 1;
            if (components != null)
            {
                foreach (var componentState in components)
                {
                    AddComponentState(componentState);
                }
            }
        }

        public void AddComponentState(GameComponentState componentState)
        {
            // Post-increment: the first component gets id 1 and nextComponentId becomes 2.
            var componentStateId = nextComponentId++;
            components = components.InstantiateAndSet(componentStateId, componentState);
            componentState.id = componentStateId;
        }
        
        #region Serialization

        [OnSerializing]
        private void OnSerializingMethod(StreamingContext ctx)
        {
            (components?.Where(x => x.Value.ShouldSave).ToDictionary(x => x.Key, x => x.Value)).ToArrays(out _ids, out _componentsSerialized);
        }
        
        [OnSerialized]
        private void ClearSerializationData(StreamingContext ctx)
        {
            _componentsSerialized = null;
            _ids = null;
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // If the arrays were null, ArraysToDict returns null and components stays null until
            // the next AddComponentState.
            components = _ids.ArraysToDict(_componentsSerialized);
                ClearSerializationData(context);
        }
        #endregion
    }
    
    /// <summary>
    /// A component state left out of saves through ShouldSave false; CreateComponent throws, so it
    /// cannot be used to build a component.
    /// </summary>
    [Serializable]
    public class NonSerializedComponentState : GameComponentState
    {
        public override bool ShouldSave => false;

        public NonSerializedComponentState() : base(null)
        {
        }

        public override GameComponent CreateComponent(GameEntity ent)
        {
            throw new LoggedException("Trying to create component from NonSerialized state");
        }
    }
    
    public class TypeComponent : GameComponent
    {
        protected ConfigEntity componentConfig;
        /// <summary>
        /// The cast expects the owning entity to be a TypeEntity, as
        /// TypeComponentState.CreateComponent also does.
        /// </summary>
        protected TypeEntity TypeEntity => (TypeEntity) entity;
        protected TypeBase TypeBase => TypeEntity.Type;
        public virtual string DescriptionText { get; protected set; }


        public TypeComponent(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity)
        {
            this.componentConfig = componentConfig;
        }

        /// <summary>
        /// Returns a one-entry list holding DescriptionText, or null when that text is null or
        /// empty.
        /// </summary>
        public virtual List<DisplayBuilderWidgetData> GetDisplayBuilderData()
        {
            var text = DescriptionText;
            if (!String.IsNullOrEmpty(text))
            {
                var list = new List<DisplayBuilderWidgetData>();
                list.AddText(text);
                return list;
            }

            return null;
        }
    }

    public class TypeComponentState : GameComponentState
    {
        private ConfigEntity componentConfig;
        public TypeComponentState(ConfigEntity componentConfig, List<GameComponentState> components) : base(components)
        {
            this.componentConfig = componentConfig;
        }

        /// <summary>
        /// Builds an assembly-qualified name from the connector's namespace, the class named in the
        /// config and the connector's assembly, then calls the constructor taking this state, the
        /// entity and the config. For namespace Game.Comp, class Door and assembly Main, the name
        /// is "Game.Comp.Door, Main". An unknown class, a throwing constructor or a result that is
        /// not a GameComponent is logged and gives null.
        /// </summary>
        public override GameComponent CreateComponent(GameEntity ent)
        {
            try
            {
                var componentNamespace = GameSpecificConnector.TypeComponentNamespace;
                if (!String.IsNullOrEmpty(componentNamespace))
                {
                    componentNamespace += ".";
                }

                var fullClassName = componentNamespace + componentConfig.GetValue<string>(InfraConfigConstants.PropertyClass) + ", " + GameSpecificConnector.TypeComponentAssembly;
                var typeEnt = ((TypeEntity) ent);
                // The order matches TypeComponent's constructor (state, entity, config); with any
                // other order CreateInstance finds no matching constructor and throws.
                var constructorParams = new object[]
                {
                    this,
                    typeEnt,
                    componentConfig
                };

                var classType = Type.GetType(fullClassName);
                if (classType == null)
                {
                    Debug.LogException(new LoggedException("Class not found: {0}. Type component of obj {1} type {2}", fullClassName, typeEnt.Type.Key, typeEnt.Type.GetType().Name));
                    return null;
                }

                GameComponent component;
                try
                {
                    // as yields null when the created object is not a GameComponent, which the
                    // check below reports.
                    component = Activator.CreateInstance(classType, constructorParams) as GameComponent;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Debug.LogErrorFormat("Error creating type component {0} of obj {1} type {2}", fullClassName, typeEnt.Type.Key, typeEnt.Type.GetType().Name);
                    return null;
                }

                if (component == null)
                {
                    Debug.LogException(new LoggedException("Can't create component {0} of obj {1} type {2}", fullClassName, typeEnt.Type.Key, typeEnt.Type.GetType().Name));
                    return null;
                }

                return component;
            }
            catch (Exception e)
            {
                // Catches failures outside the inner try, such as ent not being a TypeEntity.
                Debug.LogException(e);
                Debug.LogErrorFormat("Error instantiating type component");
                return null;
            }
        }
    }
}
