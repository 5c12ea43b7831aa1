/*
 * Keeps one global TypesManager and hands each request to a separate TypeManager per TypeBase
 * class, all sharing one TypeIdsManager. The static helpers work through the global instance and
 * turn a negative id or an empty key into null instead of a lookup. GetByClassAndKey resolves a
 * class by name and calls the generic helper through reflection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    public class TypesManager
    {
        protected static TypesManager _instance;
        public static TypesManager Instance { get { return _instance; } }
        /// <summary>
        /// Also hands the instance to GameSpecificConnector. The static helpers read Instance, so
        /// this must be called before they are used.
        /// </summary>
        public static void SetInstance(TypesManager instance)
        {
            _instance = instance;
            GameSpecificConnector.TypesManager = instance;
        }



        public static T GetByIdWithNull<T>(int id) where T : TypeBase, new()
        {
            // Id 0 is valid, since TypeIdsManager assigns ids from 0 upward.
            if (id >= 0)
            {
                return TypesManager.Instance.GetById<T>(id);
            }
            else
            {
                return null;
            }
        }

        public static T GetByKeyWithNull<T>(string key) where T : TypeBase, new()
        {
            if (!string.IsNullOrEmpty(key))
            {
                return TypesManager.Instance.GetByKey<T>(key);
            }
            else
            {
                return null;
            }
        }

        public static T GetByClassAndKey<T>(string objType, string key) where T : TypeBase
        {
            // "Sword" becomes "<TypeComponentNamespace>.Sword, <TypeComponentAssembly>". An
            // unresolved name leaves type null, and MakeGenericMethod then throws. The final cast
            // needs the resolved class to be a T.
            var type = Type.GetType(GameSpecificConnector.TypeComponentNamespace + "." + objType + ", " + GameSpecificConnector.TypeComponentAssembly);
            var getMethod = typeof(TypesManager).GetMethod("GetByKeyWithNull").MakeGenericMethod(type);
            return (T)getMethod.Invoke(null, new string[] { key });
        }

        protected Dictionary<Type, TypeManager> specificManagers;
        protected TypeIdsManager typeIdsManager;

        public TypesManager(TypeIdsManager typeIdsManager)
        {
            this.typeIdsManager = typeIdsManager;

            specificManagers = new Dictionary<Type, TypeManager>();
        }

        public T GetByKey<T>(string key) where T : TypeBase, new()
        {
            return GetSpecificManager<T>().GetByKey<T>(key);
        }

        public T GetById<T>(int id) where T : TypeBase, new()
        {
            return GetSpecificManager<T>().GetById<T>(id);
        }

        public IEnumerable<T> GetAllEntities<T>() where T : TypeBase, new()
        {
            return GetSpecificManager<T>().GetAllEntities<T>();
        }

        public bool HasEntity<T>(string key) where T : TypeBase, new()
        {
            return GetSpecificManager<T>().HasEntity<T>(key);
        }

        public bool HasEntityId<T>(int id) where T : TypeBase, new()
        {
            // An unassigned id gives a null key, and HashSet<string>.Contains(null) returns false.
            return HasEntity<T>(GetKeyFromId<T>(id));
        }

        public string GetKeyFromId<T>(int id) where T : TypeBase, new()
        {
            return GetSpecificManager<T>().GetKeyFromId<T>(id);
        }

        public TypeManager GetSpecificManager<T>()
        {
            return GetSpecificManagerFromClass(typeof(T));
        }

        /// <summary>
        /// Managers are keyed by the exact requested class, so each class has its own cache,
        /// including objects of a derived class built through a base-class request.
        /// </summary>
        public TypeManager GetSpecificManagerFromClass(Type t)
        {
            if (!specificManagers.ContainsKey(t))
            {
                specificManagers[t] = new TypeManager(typeIdsManager);
            }

            return specificManagers[t];
        }
    }
}
