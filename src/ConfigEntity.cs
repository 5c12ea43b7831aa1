/*
 * Represents one node of a hierarchical configuration tree built from a flat list of key/value
 * entries whose keys may contain dots. On first access the entries are expanded: entries from any
 * entities named under a "parents" key are merged in. They are then grouped. Dot-free keys become
 * leaf values or lists of item entities, and dotted keys are routed by their first segment into
 * child entities, which repeat the process lazily. Lookups split a dotted key and walk child
 * entities one segment at a time, and typed getters convert leaf values through
 * ConfigUtils.ParseConfigValue. Every entity in a tree shares the same root, and parent names are
 * resolved against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
    public class ConfigEntity
    {
        /// <summary>
        /// Cached snapshot of the keys in Nodes, filled on first read of ChildNames and never
        /// rebuilt afterwards.
        /// </summary>
        private string[] _childNames;
        /// <summary>
        /// Top of the tree this entity belongs to; "parents" names are always looked up from here,
        /// not from this entity.
        /// </summary>
        private ConfigEntity root;
        /// <summary>
        /// Raw entries for this node, with keys relative to this node; they are only read, never
        /// modified, because EntriesExpanded works on a copy.
        /// </summary>
        private List<KeyValuePair<string, object>> origEntries;
        private Dictionary<string, object> _nodes;
        private List<KeyValuePair<string, object>> _entriesExpanded;
        /// <summary>
        /// Used with a split count of 2 so only the first dot separates a key, e.g. "a.b.c" gives
        /// "a" and "b.c".
        /// </summary>
        private static char[] keyDelimiter = new char[] { '.' };

        public string[] ChildNames
        {
            get
            {
                if (_childNames == null)
                    _childNames = Nodes.Keys.ToArray();
                return _childNames;
            }
        }
        public string ConfigPath { get; protected set; }
        public string Key { get; protected set; }
        private Dictionary<string, object> Nodes
        {
            get
            {
                // Nodes are computed once on first access and kept, so later reads reuse the same
                // dictionary.
                return _nodes ?? (_nodes = CalculateNodes());
            }
        }
        private List<KeyValuePair<string, object>> EntriesExpanded
        {
            get
            {
                if (_entriesExpanded == null)
                {
                    _entriesExpanded = new List<KeyValuePair<string, object>>();
                    // Works on a copy so that removing the "parents" entries below leaves
                    // origEntries intact.
                    var origEntriesCopy = new List<KeyValuePair<string, object>>(origEntries);

                    List<int> parentIndices = new List<int>();
                    for (int i = 0; i < origEntriesCopy.Count; i++)
                        if (origEntriesCopy[i].Key == "parents")
                            parentIndices.Add(i);
                    if (parentIndices.Count > 0)
                    {
                        // Only the last "parents" value is used, but every "parents" entry is
                        // removed so none of them becomes a node.
                        object parentObject = origEntriesCopy[parentIndices.Last()].Value;
                        for (int i = parentIndices.Count - 1; i >= 0; i--)
                            origEntriesCopy.RemoveAt(parentIndices[i]);
                        string[] parents = new string[0];
                        if (parentObject is string)
                            parents = (parentObject as string).Split(',');
                        else if (parentObject is List<object>)
                            parents = (parentObject as List<object>).Select(x => x.ToString()).ToArray();
                        else if (parentObject == null)
                            Debug.LogException(new LoggedException("Invalid parents type at {0}: null", ConfigPath));
                        else
                            Debug.LogException(new LoggedException("Invalid parents type at {0}: {1}", ConfigPath, parentObject.GetType()));

                        // Each parent's own expanded entries are appended in the listed order; a
                        // name that does not resolve to a ConfigEntity is skipped silently.
                        foreach (string parent in parents)
                        {
                            var parentEntity = root.GetNodeInPath(parent) as ConfigEntity;
                            if (parentEntity != null)
                                foreach (var entry in parentEntity.EntriesExpanded)
                                    _entriesExpanded.Add(entry);
                        }
                    }
                    // This node's own entries come after all inherited ones, so in CalculateNodes
                    // they overwrite inherited values with the same key.
                    _entriesExpanded.AddRange(origEntriesCopy);
                }
                return _entriesExpanded;
            }
        }
        public ConfigEntity(ConfigEntity root, string myKey, string configPath, List<KeyValuePair<string, object>> entries)
        {
            this.root = root;
            origEntries = entries;
            this.ConfigPath = configPath;
            this.Key = myKey;
            // A null root marks this entity as the root itself.
            if (root == null)
                this.root = this;
        }
        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            return GetValueOrDefaultInternal(key, () => defaultValue);
        }
        public T GetValue<T>(string key)
        {
            // The fallback runs only when the key is missing or fails to convert, so the error is
            // logged only in those cases.
            return GetValueOrDefaultInternal(key, () =>
            {
                Debug.LogException(new LoggedException("Can't find config key '{0}' in '{1}'", key, ConfigPath));
                return default(T);
            });
        }
        private T GetValueOrDefaultInternal<T>(string key, Func<T> defaultGetter)
        {
            // A null node means the path is missing, or it passes through a value that is not a
            // ConfigEntity.
            object node = GetNodeInPath(key);
            if (node == null)
                return defaultGetter.Invoke();
            // Values already of type T are returned as is; anything else goes through
            // ParseConfigValue, whose failure is logged and turned into the default.
            if (node is T)
                return (T)node;
            try
            {
                return ConfigUtils.ParseConfigValue<T>(node);
            }
            catch (Exception ex)
            {
                Debug.Log(new LoggedException("Value of incorrect type: {0} at {1}\nExpected: {2}, got: {3}", key, ConfigPath, typeof(T), node.GetType()));
                return defaultGetter();
            }
        }

        public IEnumerable<ConfigEntity> GetChildEntities()
        {
            return Nodes.Values.OfType<ConfigEntity>();
        }
        public ConfigEntity GetChild(string key, bool allowNotFound = false)
        {
            // An empty or null key refers to this entity itself.
            if (string.IsNullOrEmpty(key))
                return this;
            var value = GetNodeInPath(key);
            if (value is ConfigEntity)
                return value as ConfigEntity;
            if (!allowNotFound)
                Debug.LogException(new LoggedException("Child ConfigEntity not found: {0} at {1}", key, ConfigPath));
            return null;
        }

        public bool HasConfigEntityChild(string key)
        {
            return GetNodeInPath(key) is ConfigEntity;
        }
        public bool HasChild(string key)
        {
            return GetNodeInPath(key) != null;
        }
        
        public bool HasPath(string key)
        {
            return GetNodeInPath(key) != null;
        }
        public void DebugPrint()
        {
            foreach (string key in ChildNames)
            {
                object node = GetNodeInPath(key);
                if (node is ConfigEntity)
                    (node as ConfigEntity).DebugPrint();
                else Debug.LogFormat("{0}.{1}={2}", ConfigPath, key, node.ToString());
            }

        }
        public override string ToString()
        {
            return "ConfigEntity " + ConfigPath;
        }
        private Dictionary<string, object> CalculateNodes()
        {
            Dictionary<string, object> nodes = new Dictionary<string, object>();
            // The root has an empty ConfigPath, so its children get paths without a leading dot,
            // e.g. "units" rather than ".units".
            string dotConfigPath = ConfigPath == "" ? "" : ConfigPath + ".";

            var childEntries = new Dictionary<string, List<KeyValuePair<string, object>>>();
            foreach (var entry in EntriesExpanded)
            {
                string curPath = entry.Key;
                var curValue = entry.Value;
                // A key without a dot is a leaf at this level; a dotted key belongs to a child
                // entity.
                int nextDotPos = curPath.IndexOf(".");
                if (nextDotPos < 0)
                {//end of path. Add the object
                    if (curValue == null)
                    {
                        // A null value deletes whatever was set earlier under this name, including
                        // dotted entries already gathered for a child, so later entries can re-add
                        // it.
                        childEntries.Remove(curPath);
                        nodes.Remove(curPath);
                    }
                    else if (curValue is List<List<KeyValuePair<string, object>>>)
                    {
                        List<List<KeyValuePair<string, object>>> items = curValue as List<List<KeyValuePair<string, object>>>;

                        List<ConfigEntity> subEntities = new List<ConfigEntity>();
                        for (int i = 0; i < items.Count; i++)
                        {
                            List<KeyValuePair<string, object>> entries = items[i];
                            // Items get indexed keys, e.g. a list under "waves" yields entities
                            // keyed "waves[0]", "waves[1]" with paths such as "level.waves[0]".
                            string itemKey = string.Format("{0}[{1}]", curPath, i);
                            ConfigEntity subEntity = new ConfigEntity(root, itemKey, dotConfigPath + itemKey, entries);
                            subEntities.Add(subEntity);
                        }
                        nodes[curPath] = subEntities;
                    }
                    else
                        nodes[curPath] = curValue;
                }
                else
                {
                    // For "unit.hp.max" this gives child "unit" and remaining path "hp.max" for
                    // that child.
                    string childNodeName = curPath.Substring(0, nextDotPos);
                    string remainingPath = curPath.Substring(nextDotPos + 1);
                    if (!childEntries.ContainsKey(childNodeName))
                        childEntries[childNodeName] = new List<KeyValuePair<string, object>>();
                    childEntries[childNodeName].Add(new KeyValuePair<string, object>(remainingPath, curValue));
                }
            }
            // Child entities are created after every entry is read, so a child replaces a leaf
            // value stored earlier under the same name.
            foreach (string childNodeName in childEntries.Keys)
            {
                nodes[childNodeName] = new ConfigEntity(root, childNodeName, dotConfigPath + childNodeName, childEntries[childNodeName]);
            }
            return nodes;
        }
        private object GetNodeInPath(string key)
        {
            // Walks one segment per call: for "a.b.c" it looks up "a" here and passes "b.c" to
            // that child.
            string[] parts = key.Split(keyDelimiter, 2);
            string firstKey = parts[0];
            if (!Nodes.ContainsKey(firstKey))
                return null;
            object node = Nodes[firstKey];
            if (parts.Length == 1)
                return node;
            // A remaining path under a non-entity value cannot be followed, so the lookup reports
            // it as missing.
            if (!(node is ConfigEntity))
                return null;
            return (node as ConfigEntity).GetNodeInPath(parts[1]);
        }
        public IEnumerator<KeyValuePair<string, object>> GetEnumeratorRecursive()
        {
            string myConfigPath = ConfigPath;
            // The prefix turns leaf keys into full dotted paths, e.g. "units.speed"; the root's
            // own leaves get no prefix.
            string myKeyPrefix = string.IsNullOrEmpty(myConfigPath) ? "" : myConfigPath + ".";
            foreach (var child in Nodes)
            {
                // Child entities are flattened recursively; anything else, including lists of item
                // entities, is yielded as a single leaf value.
                ConfigEntity childEntity = (child.Value as ConfigEntity);
                if (childEntity != null)
                {
                    IEnumerator<KeyValuePair<string, object>> childEnum = childEntity.GetEnumeratorRecursive();
                    while (childEnum.MoveNext())
                        yield return childEnum.Current;
                }
                else yield return new KeyValuePair<string, object>(myKeyPrefix + child.Key, child.Value);
            }            
        }
    }
}
