/*
 * Builds and caches the TypeBase objects of one class by key and by id. GetByKey builds on first
 * request through CreateNewByKey, which follows aliases and asks TypeIdsManager for the key's id.
 * A null placeholder marks a key while it is being built, so a nested request for the same key is
 * reported as circular. GetById turns an id back into a key and goes through GetByKey, so both
 * caches end up holding the same object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


namespace Infrastructure
{
    public class TypeManager
    {
        protected Dictionary<string, string> AKAs = new Dictionary<string, string>();
        /// <summary>
        /// Filled once from the entity config's child names and not refreshed afterwards.
        /// </summary>
        protected HashSet<string> allEntryKeys;
        protected Dictionary<string, object> entriesByKey = new Dictionary<string, object>();
        protected Dictionary<int, object> entriesById = new Dictionary<int, object>();
        protected HashSet<object> allEntries;
        protected TypeIdsManager typeIdsManager;
        /// <summary>
        /// A bare, unloaded instance kept only for reading the alias config.
        /// </summary>
        protected TypeBase emptyT;

        public TypeManager(TypeIdsManager typeIdsManager)
        {
            this.typeIdsManager = typeIdsManager;
        }

        public T GetByKey<T>(string key) where T : TypeBase, new()
        {
            if (!entriesByKey.ContainsKey(key))
            {
                // The null placeholder marks the key as in progress. If building "a" asks for "a"
                // again, the inner call finds null and takes the circular-construction branch.
                entriesByKey[key] = null;
                T entry = null;
                try
                {
                    entry = CreateNewByKey<T>(key);
                    entriesByKey[key] = entry;
                }
                finally
                {
                    // A build that throws or gives null drops the placeholder, so a later request
                    // builds the key again instead of reporting a circular construction.
                    if (entry == null) entriesByKey.Remove(key);
                }
                return entry;
            }
            else
            {
                var entry = (T)entriesByKey[key];
                if (entry == null)
                {
                    Utils.LogException("Circular Type Construction - trying to get {0} with key {1} while it itself is being generated", typeof(T).Name, key);
                    return default(T);
                }
                return entry;
            }
        }

        public T GetById<T>(int id) where T : TypeBase, new()
        {
            // Ids with no known key are logged and yield null. Known ids go through GetByKey, so
            // they share its cache.
            return (T)entriesById.GetOrAddFunc(id, () =>
            {
                var key = typeIdsManager.GetKey<T>(id);
                if (string.IsNullOrEmpty(key))
                {
                    Debug.LogException(new LoggedException("Can't find object of type {0} with id {1}", typeof(T).Name, id));
                    return null;
                }
                return GetByKey<T>(key);
            });
        }

        /// <summary>
        /// Checks the entity config's child names, not the built entries. A key defined only under
        /// the alias config therefore counts as absent.
        /// </summary>
        public bool HasEntity<T>(string key) where T : TypeBase, new()
        {
            CacheEntityKeys<T>();
            return allEntryKeys.Contains(key);
        }

        public string GetKeyFromId<T>(int id) where T : TypeBase, new()
        {
            CacheEntityKeys<T>();

            return typeIdsManager.GetKey<T>(id);
        }

        /// <summary>
        /// On the first call this builds every listed key and stores the results. Later calls
        /// return that stored set without rebuilding.
        /// </summary>
        public IEnumerable<T> GetAllEntities<T>() where T : TypeBase, new()
        {
            if (allEntries == null)
            {
                CacheEntityKeys<T>();
                allEntries = new HashSet<object>(allEntryKeys.Select(x => GetByKey<T>(x)));
            }

            return allEntries.Cast<T>();
        }

        protected void CacheEntityKeys<T>() where T : TypeBase, new()
        {
            if (allEntryKeys == null)
            {
                allEntryKeys = new HashSet<string>(TypeBase.GetItemTypes<T>());
            }
        }

        protected T CreateNewByKey<T>(string key) where T : TypeBase, new()
        {
            // For an alias, the real key is built (or taken from the cache) and stored under both
            // keys, so both resolve to one object.
            var akaKey = GetEmptyT<T>().GetAkaFromKey(key);
            if (akaKey != key)
            {
                return GetByKey<T>(akaKey);
            }

            var newT = new T();
            // The id is assigned before the config lookup, so a key with no entity entry still
            // gets an id.
            var id = typeIdsManager.GetId<T>(key);

            var typeBase = (newT.GetTypeByKey(key, id));

            try
            {
                // GetTypeByKey may return a configured subclass, and the cast checks it is a T. A
                // null result passes the cast and is returned as null.
                return (T)(object)typeBase;
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("Can't cast {0} to {1}. Type: {2}", key, typeof(T).ToString(), typeBase.GetType().ToString());
                // Rethrowing lets GetByKey's finally drop the placeholder for this key.
                throw e;
            }
        }

        protected TypeBase GetEmptyT<T>() where T : TypeBase, new()
        {
            return emptyT ?? (emptyT = new T());
        }

        protected string GetAkaFromKey<T>(string key) where T : TypeBase, new()
        {
            return GetEmptyT<T>().GetAkaFromKey(key);
        }
    }
}
