/*
 * Serializable record holding a config path, a key and a list of sub-component states.
 */
using System.Collections.Generic;

namespace Infrastructure
{
    [System.Serializable]
    public struct InstanceComponentData
    {
        public List<GameComponentState> subComponents;
        public string configPath;
        public string key;
    }
}
