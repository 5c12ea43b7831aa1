/*
 * Loads one game type definition from configuration and exposes its name, description, tags and
 * components. GetTypeByKey finds the entry under "<TypeConfigKey>.entity". If the entry names a
 * class, it creates an object of that class, copies the config, key and id into it, and loads that
 * object instead. LoadFromConfig then fills the tags, name and description, builds the
 * type-component entity, and builds per-component config data from the instance-component entries.
 * The description, hover and display-builder outputs all read the state that LoadFromConfig
 * leaves, so they need it to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
    public abstract class TypeBase : IIdentifiable, IHasTags, ITextSlabContent
    {
        /// <summary>
        /// Outer key is the resolved instance-component class; inner key is the component's config
        /// key. A value is null when that class has no nested ComponentConfigData type. The
        /// description builders skip those null values.
        /// </summary>
        public Dictionary<System.Type, Dictionary<string, ComponentConfigDataBase>> componentsConfigs;

        protected ConfigEntity configEntity;
        /// <summary>
        /// Set by LoadFromConfig and read by GetComponentConfigDatas and
        /// GetInstanceComponentStates, so both need LoadFromConfig to have assigned it first.
        /// </summary>
        protected IEnumerable<ConfigEntity> instanceComponentConfigs;

        /// <summary>
        /// Prefix for every config path this type reads. For "units" the entries sit under
        /// "units.entity", aliases under "units.aka", and the default name key for "archer" is
        /// "units.archer".
        /// </summary>
        protected abstract string TypeConfigKey { get; }

        public static string[] GetItemTypes<T>() where T : TypeBase, new()
        {
            // The throwaway instance exists only to reach the instance-level TypeConfigKey. It is
            // never loaded, so only the entity node's child names are read.
            var t = new T(); //Lame but works
            return t.TypesConfig.ChildNames;
        }

        public string Name { get; protected set; }
        public string Description { get; protected set; }
        public string Key { get; protected set; }
        public int Id { get; protected set; }
        /// <summary>
        /// Null until LoadFromConfig runs, so HasTag needs a loaded instance.
        /// </summary>
        public HashSet<string> Tags { get; protected set; }

        /// <summary>
        /// Replaced with a new entity on each LoadFromConfig call.
        /// </summary>
        public GameEntity TypeComponents { get; private set; }

        public ConfigEntity Config
        {
            get
            {
                return configEntity;
            }
        }

        public virtual string ComponentsDescription { get; protected set; }

        public virtual string TextSlabText
        {
            get
            {
                return Name;
            }
        }
        public virtual string TextSlabHover
        {
            get
            {
                return null;
            }
        }

        protected string _hover = null;
        /// <summary>
        /// The first read generates and stores the text. Later reads return the stored string until
        /// _hover is set back to null.
        /// </summary>
        public virtual string Hover { get { return _hover ?? (_hover = GenerateHoverText()); } }

        protected string _fullDesc = null;
        /// <summary>
        /// Cached the same way as Hover. Hover itself embeds this text, so both keep whatever
        /// description existed when they were first read.
        /// </summary>
        public virtual string FullDescription { get { return _fullDesc ?? (_fullDesc = GenerateFullDescription()); } }

        public bool NoAnaltics { get; protected set; }

        protected string TypesConfigPath
        {
            get
            {
                return TypeConfigKey + ".entity";
            }
        }

        protected string AkasConfigPath
        {
            get
            {
                return TypeConfigKey + ".aka";
            }
        }

        protected ConfigEntity TypesConfig
        {
            get
            {
                // Fetched from GameSpecificConnector.Config on every access rather than stored.
                return GameSpecificConnector.Config.GetChild(TypesConfigPath, false);
            }
        }

        protected ConfigEntity AkasConfig
        {
            get
            {
                return GameSpecificConnector.Config.GetChild(AkasConfigPath, true);
            }
        }

        /// <summary>
        /// Maps an alias to its real key, or returns the key unchanged. With an alias "old" →
        /// "new", passing "old" returns "new" and passing "new" returns "new". A missing alias node
        /// also returns the key.
        /// </summary>
        public string GetAkaFromKey(string key)
        {
            if (AkasConfig?.HasChild(key) ?? false)
            {
                return AkasConfig.GetValue<string>(key);
            }
            else
            {
                return key;
            }
        }

        public virtual TypeBase GetTypeByKey(string key, int id)
        {
            // Name is assigned before the lookup, so a missing entry still leaves this instance
            // named after the key when null is returned.
            this.Name = key;
            this.configEntity = TypesConfig.GetChild(key, false);
            if (this.configEntity == null) return null;
            this.Key = key;
            this.Id = id;

            // The sentinel default tells "no class property" apart from any real class name.
            // Without a class property, this same instance becomes the result.
            var type = this.configEntity.GetValueOrDefault<string>(InfraConfigConstants.PropertyClass, "~~Default~~");
            if (type == "~~Default~~")
            {
                LoadFromConfig();
                return this;
            }
            else
            {
                try
                {
                    // Type.GetType gives null for an unresolvable name, and
                    // Activator.CreateInstance then throws ArgumentNullException, which the catch
                    // handles. "as TypeBase" gives null when the class resolves but is not a
                    // TypeBase.
                    var typeObj = System.Activator.CreateInstance(System.Type.GetType(type)) as TypeBase;
                    if (typeObj == null)
                    {
                        Debug.LogErrorFormat("Can't instantiate object of type: {0} from base type {1} with id {2}", type, GetType().ToString(), key);
                        LoadFromConfig();
                        return this;
                    }
                    // The new object never goes through GetTypeByKey, so these three fields are
                    // all it receives before loading. Name is set later by its LoadFromConfig.
                    typeObj.configEntity = this.configEntity;
                    typeObj.Key = key;
                    typeObj.Id = id;
                    typeObj.LoadFromConfig();
                    return typeObj;
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                    Debug.LogErrorFormat("Error instantiating object of type: {0} from base type {1} with id {2}", type, GetType().ToString(), key);
                    // As above, this instance is loaded as the fallback.
                    LoadFromConfig();
                    return this;
                }
            }
        }

        /// <summary>
        /// Needs configEntity and Key to be set. instanceComponentConfigs must be assigned before
        /// GetComponentConfigDatas runs at the end, and TypeComponents must exist before its states
        /// are added.
        /// </summary>
        public virtual void LoadFromConfig()
        {
            this.Tags = ConfigUtils.ParseSet(configEntity, InfraConfigConstants.PropertyTags);
            this.instanceComponentConfigs = ConfigUtils.ParseDictionary<ConfigEntity>(configEntity, InfraConfigConstants.PropertyInstanceComponents).Values;



            // Without a "name" value, the text key "<TypeConfigKey>.<Key>" is tried. If TextUtils
            // has no name for the result, the raw key is used. For "units"/"archer" with no text,
            // Name becomes "archer".
            var name = configEntity.GetValueOrDefault<string>("name", $"{TypeConfigKey}.{this.Key}");
            this.Name = TextUtils.HasName(name) ? TextUtils.GetName(name) : this.Key;

            // Defaults to the name text key, so the same key can provide the description. When
            // TextUtils has no description for it, Description stays null.
            var desc = configEntity.GetValueOrDefault<string>("desc", name);
            this.Description = TextUtils.HasDesc(desc) ? TextUtils.GetDesc(desc) : null;

            // Starts from an empty state with id 0, passing this type in so the entity can refer
            // back to it.
            this.TypeComponents = new TypeEntity(new GameEntityState(0, new List<GameComponentState>()), this);


            foreach (var typeComponentState in GetTypeComponentStates(this.TypeComponents))
            {
                this.TypeComponents.AddComponent(typeComponentState);
            }

            componentsConfigs = GetComponentConfigDatas();

            // A missing "no-analytics" value reads as false.
            this.NoAnaltics = configEntity.GetValueOrDefault<bool>("no-analytics", false);
        }

        public bool HasTag(string tag)
        {
            return Tags.Contains(tag);
        }

        public override string ToString()
        {
            return Key;
        }

        /// <summary>
        /// Joins the non-empty texts from non-null instance-component config data, then every type
        /// component's DescriptionText, each as its own paragraph. componentsConfigs must already
        /// be built by LoadFromConfig.
        /// </summary>
        public virtual string GetAllComponentsDescriptions()
        {
            var sb = new MyStringBuilder();

            foreach (var typeData in componentsConfigs.Values)
            {
                foreach (var configData in typeData.Values)
                {
                    if (configData != null)
                    {
                        var desc = configData.GetDescriptionText();
                        if (!string.IsNullOrEmpty(desc))
                        {
                            sb.AddTextNextParagraph(desc);
                        }
                    }
                }
            }

            // The explicit TypeComponent loop variable makes foreach cast each element, so any
            // other component kind would throw InvalidCastException.
            foreach (TypeComponent typeComp in TypeComponents.GetComponents())
            {
                sb.AddTextNextParagraph(typeComp.DescriptionText);
            }

            return sb.ToString();
        }

        public virtual List<DisplayBuilderWidgetData> GetAllComponentsDisplayBuilderData()
        {
            var dataList = new List<DisplayBuilderWidgetData>();
            foreach (var typeData in componentsConfigs.Values)
            {
                foreach (var configData in typeData.Values)
                {
                    if (configData != null)
                    {
                        // A separator follows a config only if it added entries. If the count goes
                        // from 3 to 5, a separator is added; if it stays 3, none is added.
                        // Type-component data below is appended with no separators, and null
                        // results are skipped.
                        var started = dataList.Count;
                        configData.AddDisplayBuilderData(dataList);
                        if (dataList.Count > started)
                        {
                            dataList.AddSeparator();
                        }
                    }
                }
            }

            foreach (var typeComp in TypeComponents.GetComponents())
            {
                var data = ((TypeComponent)typeComp).GetDisplayBuilderData();
                if (data != null)
                {
                    dataList.AddRange(data);
                }
            }

            return dataList;
        }

        public virtual string GetDescriptionText()
        {
            return GetAllComponentsDescriptions();
        }

        /// <summary>
        /// Lets a type be passed where a string key is expected. It yields Key, and yields null for
        /// a null type.
        /// </summary>
        public static implicit operator string(TypeBase t)
        {
            if (t == null) return null;
            return t.ToString();
        }

        public Dictionary<string, ComponentConfigDataBase> GetComponentConfigsOfType<T>() where T : GameComponent
        {
            // The lookup is by the exact typeof(T), so components registered under a derived class
            // are not found when asking for a base class.
            return componentsConfigs.GetOrDefault(typeof(T));
        }

        public ComponentConfigDataBase GetComponentConfigOfType<T>() where T : GameComponent
        {
            var configs = GetComponentConfigsOfType<T>();
            if (configs == null || configs.Count == 0) return null;
            // With several matches it logs and still returns one of them. Which one depends on the
            // Dictionary's enumeration order.
            if (configs.Count > 1) Utils.LogException("Getting single component of type {0} but there are several", typeof(T).FullName);
            return configs.First().Value;
        }

        /// <summary>
        /// Puts the own Description first, then the component descriptions.
        /// </summary>
        public virtual string GenerateFullDescription()
        {
            var sb = new MyStringBuilder();

            sb.AddTextNextParagraph(Description);
            sb.AddTextNextParagraph(GetAllComponentsDescriptions());

            return sb.ToString();
        }

        /// <summary>
        /// Name, then any extras, then the cached FullDescription. Hover calls this with no extras.
        /// </summary>
        public virtual string GenerateHoverText(string extras = null)
        {
            var sb = new MyStringBuilder();
            sb.AddTextNextParagraph(Name);
            sb.AddTextNextParagraph(extras);
            sb.AddTextNextParagraph(FullDescription);
            return sb.ToString();
        }


        public static GameComponentState CreateComponentStateFromConfig(ConfigEntity componentConfig)
        {
            // The state class name is the configured class with "State" appended, so "Health"
            // becomes "HealthState". The namespace and assembly come from GameSpecificConnector.
            var className = componentConfig.GetValue<string>(InfraConfigConstants.PropertyClass) + "State";

            // Carries the config path and key so the state can find its config again. It starts
            // with no sub-components.
            var instanceData = new InstanceComponentData() { subComponents = new List<GameComponentState>(), configPath = componentConfig.ConfigPath, key = componentConfig.Key };
            return Utils.InstantiateByClass<GameComponentState>(className, GameSpecificConnector.ComponentStateNamespace, GameSpecificConnector.ComponentStateAssembly, new object[] { instanceData });
        }

        protected virtual List<GameComponentState> GetInstanceComponentStates()
        {
            var componentStates = new List<GameComponentState>();

            // States that come back as null are skipped rather than added.
            foreach (var componentConfig in instanceComponentConfigs)
            {
                var state = CreateComponentStateFromConfig(componentConfig);
                if (state != null)
                {
                    componentStates.Add(state);
                }
            }

            return componentStates;
        }

        protected virtual Dictionary<System.Type, Dictionary<string, ComponentConfigDataBase>> GetComponentConfigDatas()
        {
            var dict = new Dictionary<System.Type, Dictionary<string, ComponentConfigDataBase>>();
            foreach (var componentConfig in instanceComponentConfigs)
            {
                try
                {
                    // The class name is qualified as "<namespace>.<class>, <assembly>", for
                    // example "Game.Comp.Health, GameAsm". An empty namespace gives "Health,
                    // GameAsm" with no leading dot.
                    var instComponentNamespace = GameSpecificConnector.InstanceComponentNamespace;
                    if (!string.IsNullOrEmpty(instComponentNamespace))
                    {
                        instComponentNamespace += ".";
                    }

                    var fullComponentClassName = instComponentNamespace + componentConfig.GetValue<string>(InfraConfigConstants.PropertyClass) + ", " + GameSpecificConnector.InstanceComponentAssembly;
                    var componentType = System.Type.GetType(fullComponentClassName);
                    // An unresolvable class is logged and left out of the dictionary entirely.
                    if (componentType == null)
                    {
                        Debug.LogException(new LoggedException($"Can't find instance component type: {fullComponentClassName}"));
                        continue;
                    }

                    // A component class can supply a nested ComponentConfigData type, which is
                    // built from the component's ConfigEntity.
                    var nestedType = componentType.GetNestedType("ComponentConfigData");
                    if (nestedType != null)
                    {
                        var configData = System.Activator.CreateInstance(nestedType, new object[] { componentConfig }) as ComponentConfigDataBase;
                        // Entries sharing both class and config key overwrite one another, so the
                        // last one wins.
                        dict.GetOrAddNew(componentType)[componentConfig.Key] = configData;
                    }
                    else
                    {
                        // Storing null still records that the component type is present, so
                        // GetComponentConfigsOfType finds it.
                        dict.GetOrAddNew(componentType)[componentConfig.Key] = null;
                    }

                }
                catch (System.Exception e)
                {
                    // Each component is handled inside its own try, so one failure is logged and
                    // the remaining components are still processed.
                    Debug.LogException(e);
                    Debug.LogErrorFormat("Error instantiating data type of component {0} in object {1}", componentConfig.Key, Key);
                }
            }
            return dict;
        }

        /// <summary>
        /// Creates one state per entry under the type-components property, each with an empty
        /// sub-component list.
        /// </summary>
        protected virtual List<TypeComponentState> GetTypeComponentStates(GameEntity containingEntity)
        {
            var componentStates = new List<TypeComponentState>();

            foreach (var typeComponentConfig in ConfigUtils.ParseDictionary<ConfigEntity>(configEntity, InfraConfigConstants.PropertyTypeComponents).Values)
            {
                componentStates.Add(new TypeComponentState(typeComponentConfig, new List<GameComponentState>()));
            }

            return componentStates;
        }
    }
}
