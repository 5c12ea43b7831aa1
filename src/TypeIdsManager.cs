/*
 * Gives each config key a stable integer id, separately for each TypeBase class. The key-to-id
 * maps live inside a serializable state object so the ids carry over between saves. The
 * constructor rebuilds one SpecificTypeIdsManager per saved class name and drops the maps whose
 * class no longer resolves. New keys get the next free id, and existing ids are never changed or
 * reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{

    public class TypeIdsManager
    {
        /// <summary>
        /// Shared by reference with the specific managers. Ids they allocate are written straight
        /// into this state's dictionaries.
        /// </summary>
        TypeIdsManagerState state;
        Dictionary<System.Type, SpecificTypeIdsManager> specificManagers;

        public TypeIdsManager(TypeIdsManagerState state)
        {
            this.state = state;
            this.specificManagers = new Dictionary<Type, SpecificTypeIdsManager>();

            var toRemove = new List<string>();
            foreach (var kvp in state.converters)
            {
                // Saved names are resolved only inside TypeComponentAssembly. They are stored as
                // FullName by GetSpecificManager, so a class in another assembly resolves to null
                // here and is dropped.
                var className = kvp.Key + ", " + GameSpecificConnector.TypeComponentAssembly;
                var type = System.Type.GetType(className);
                if (type == null)
                {
                    toRemove.Add(kvp.Key);
                    continue;
                }
                specificManagers[type] = new SpecificTypeIdsManager(kvp.Value);
            }

            // Removal waits until after the loop because changing a Dictionary while enumerating
            // it throws InvalidOperationException.
            foreach (var remove in toRemove)
            {
                Debug.LogWarning("Removing ID manager for type " + remove);
                state.converters.Remove(remove);
            }
        }

        public int GetId<T>(string key) where T : TypeBase
        {
            return GetSpecificManager<T>().GetId(key);
        }

        public string GetKey<T>(int id) where T : TypeBase
        {
            return GetSpecificManager<T>().GetKey(id);
        }

        SpecificTypeIdsManager GetSpecificManager<T>()
        {
            var t = typeof(T);
            if (!specificManagers.ContainsKey(t))
            {
                var dict = new Dictionary<string, int>();
                // Registers the new empty map in the state so ids created later are saved with it.
                state.converters[t.FullName] = dict;
                specificManagers[t] = new SpecificTypeIdsManager(dict);
            }
            return specificManagers[t];
        }

        //Used to map between a type class and its key. Keeps track of values so that we always return the same value for each key
        public class SpecificTypeIdsManager
        {
            public Dictionary<string, int> keyToIdState;
            public Dictionary<int, string> idToKeyCache;
            public int nextId;

            public SpecificTypeIdsManager(Dictionary<string, int> keyToIdState)
            {
                this.keyToIdState = keyToIdState;

                this.idToKeyCache = new Dictionary<int, string>();
                // nextId becomes one past the highest saved id. From {a:0, b:3} it is 4, and ids 1
                // and 2 stay unassigned. An empty map starts at 0.
                this.nextId = 0;

                foreach (var kvp in keyToIdState)
                {
                    this.idToKeyCache[kvp.Value] = kvp.Key;
                    if (kvp.Value >= this.nextId)
                    {
                        this.nextId = kvp.Value + 1;
                    }
                }
            }

            /// <summary>
            /// Unknown keys are assigned an id on first request, so this never reports a missing
            /// key.
            /// </summary>
            public int GetId(string key)
            {
                if (!keyToIdState.ContainsKey(key))
                {
                    this.keyToIdState[key] = nextId;
                    this.idToKeyCache[nextId] = key;
                    nextId++;
                }

                return this.keyToIdState[key];
            }

            /// <summary>
            /// Unlike GetId, an unknown id assigns nothing and returns null.
            /// </summary>
            public string GetKey(int id)
            {
                if (!this.idToKeyCache.ContainsKey(id))
                {
                    return null;
                }
                return this.idToKeyCache[id];
            }
        }
    }

    [System.Serializable]
    public class TypeIdsManagerState
    {
        /// <summary>
        /// Maps a class FullName to that class's key-to-id map.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> converters;

        public TypeIdsManagerState()
        {
            converters = new Dictionary<string, Dictionary<string, int>>();
        }
    }
}
