/*
 * Static access point to game-specific configuration. GameConfig is filled lazily: when no config
 * is set, reading it raises onConfigRequired, and a handler is expected to assign _gameConfig
 * before the value is returned. Config and TextsConfig both read through GameConfig, while
 * TypesManager is assigned directly.
 */
using System;
using UnityEngine;

namespace Infrastructure
{
    public static class GameSpecificConnector
    {
        public static IGameConfig _gameConfig;
        public static  IGameConfig GameConfig
        {
            get
            {
                if (_gameConfig == null)
                {
                    onConfigRequired();
                }
                return _gameConfig;
            }
        }
        public static ConfigEntity Config => GameConfig.ConfigManager.config;
        public static TextsManager TextsConfig => GameConfig.TextsManager;
        public static TypesManager TypesManager { get; set; }
        /// <summary>
        /// Fixed namespace and assembly names for the component state, instance component and type
        /// component classes.
        /// </summary>
        public static string ComponentStateNamespace => "MobileBase.State";
        public static string ComponentStateAssembly => "Assembly-CSharp";
        public static string InstanceComponentNamespace => "MobileBase";
        public static string InstanceComponentAssembly => "Assembly-CSharp";
        public static string TypeComponentNamespace => "MobileBase";
        public static string TypeComponentAssembly => "Assembly-CSharp";

        public static event Action onConfigRequired;
    }
}
