/*
 * Groups access to the config, text and mod utility managers plus a build number.
 */
using UnityEngine;

namespace Infrastructure
{
    public interface IGameConfig
    {
        ConfigManager ConfigManager { get; }

        TextsManager TextsManager { get; }

        int VersionBuildNumberInstance { get; }

        ModUtils ModUtils { get; }
    }
}
