/*
 * Finds mods in a local Modding/Mods folder and in subscribed Steam Workshop items, reads each
 * folder's ModConfig.json into a MyModInfo, and keeps each mod's enabled flag in PlayerPrefs.
 * LocalMods, ModList and ActiveMods are built on first read and cached. ModList puts local mods
 * first and appends workshop mods, and ActiveMods filters ModList through IsModEnabled. Because of
 * that cache, SetModEnabled changes PlayerPrefs but not an ActiveMods array that was already
 * built. currentModdedFiles is a separate set that callers fill through AddModdedFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Infrastructure.MiniJSON;
using UnityEngine;
using Steamworks;

namespace Infrastructure;

public class ModUtils
{
    private MyModInfo[] _modList;
    private MyModInfo[] _localMods;
    private MyModInfo[] _activeMods;

    public HashSet<string> currentModdedFiles = new HashSet<string>();
    public MyModInfo[] ModList
    {
        get
        {
            if (_modList == null)
            {
                List<MyModInfo> mods = new List<MyModInfo>(LocalMods);
                List<MyModInfo> workshopMods = GetWorkshopMods();
                // A workshop mod is dropped when its nonzero uid matches a local mod's uid; uid 0
                // is never treated as a duplicate. Example: if both a local mod and a workshop mod
                // have uid 42, only the local copy is kept.
                foreach (var mod in workshopMods.Where(x => x.uid != 0 && !mods.Where(y => x.uid == y.uid).IsEmpty()))
                {
                    Debug.Log("Workshop mod exists locally, ignoring workshop version: " + mod.uid);
                }
                workshopMods.RemoveAll(x => x.uid != 0 && !mods.Where(y => x.uid == y.uid).IsEmpty());
                mods.AddRange(workshopMods);
                _modList = mods.ToArray();
            }
            return _modList;
        }
    }
    public MyModInfo[] LocalMods
    {
        get
        {
            if (_localMods == null)
            {
                _localMods = GetLocalMods().ToArray();
            }
            return _localMods;
        }
    }
    public MyModInfo[] ActiveMods
    {
        get
        {
            if (_activeMods == null)
            {
                _activeMods = ModList.Where(x => IsModEnabled(x)).ToArray();
            }
            return _activeMods;
        }
    }

    public string[] ActiveModTitles => ActiveMods.Select(x => x.title).ToArray();


    /// <summary>
    /// A mod with no stored key counts as disabled, so newly found mods start off.
    /// </summary>
    public static bool IsModEnabled(MyModInfo mod)
    {
        string modEnabledKey = GetModEnabledKey(mod);
        if (PlayerPrefs.HasKey(modEnabledKey))
        {
            return PlayerPrefs.GetInt(modEnabledKey) != 0;
        }
        return false;
    }

    /// <summary>
    /// Compares the mod's full folder path with ModFolder by prefix, so workshop install folders
    /// outside that folder are not local.
    /// </summary>
    public static bool IsLocalMod(MyModInfo mod)
    {
        Debug.Log($"Mod is local '{mod.modFolder}': {mod.modFolder.StartsWith(ModFolder)}");
        return mod.modFolder.StartsWith(ModFolder);
    }

    public void SetModEnabled(MyModInfo mod, bool enabled)
    {
        string modEnabledKey = GetModEnabledKey(mod);
        PlayerPrefs.SetInt(modEnabledKey, enabled ? 1 : 0);
    }

    public void ToggleModEnabled(MyModInfo mod)
    {
        SetModEnabled(mod, !IsModEnabled(mod));
    }

    public void AddModdedFile(string filename)
    {
        if (!currentModdedFiles.Contains(filename))
        {
            currentModdedFiles.Add(filename);
            Debug.Log("Active mod file found: " + filename);
        }
    }

    /// <summary>
    /// Built from the process's current directory with '/' turned into the platform separator,
    /// followed by Modding and Mods.
    /// </summary>
    public static string ModFolder => Environment.CurrentDirectory.Replace('/', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "Modding" + Path.DirectorySeparatorChar + "Mods";

    /// <summary>
    /// The key contains the full folder path, so moving or renaming a mod's folder makes it read as
    /// disabled again.
    /// </summary>
    private static string GetModEnabledKey(MyModInfo mod)
    {
        return "_mod_enabled_" + mod.modFolder;
    }

    private static List<MyModInfo> GetLocalMods()
    {
        List<MyModInfo> mods = new List<MyModInfo>();
        // A missing mods folder gives an empty list rather than an error, and subfolders whose
        // config fails to load are skipped.
        if (!Directory.Exists(ModFolder))
        {
            return mods;
        }
        foreach (string dir in Directory.GetDirectories(ModFolder))
        {
            MyModInfo modInfo = GetModInfo(dir);
            if (modInfo != null)
            {
                mods.Add(modInfo);
                Debug.Log("Found local mod: \"" + modInfo.title + "\" with uid " + modInfo.uid + ". Enabled: " + IsModEnabled(modInfo));
            }
        }
        return mods;
    }

    private static List<MyModInfo> GetWorkshopMods()
    {
        List<MyModInfo> mods = new List<MyModInfo>();
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("Steam not initialized. No workshop mods.");
            return mods;
        }
        // The count is read first to size the buffer, then replaced by the number of ids
        // GetSubscribedItems actually wrote.
        uint numSubscribedItems = SteamUGC.GetNumSubscribedItems();
        PublishedFileId_t[] itemIds = new PublishedFileId_t[numSubscribedItems];
        numSubscribedItems = SteamUGC.GetSubscribedItems(itemIds, numSubscribedItems);
        for (int i = 0; i < (int)numSubscribedItems; i++)
        {
            PublishedFileId_t itemId = itemIds[i];
            uint itemState = SteamUGC.GetItemState(itemId);
            Debug.Log("Workshop item " + itemId.m_PublishedFileId.ToString() + " state: " + Convert.ToString(itemState, 2));
            // The installed flag (4) of the item state is tested; the item is skipped without it or
            // when no install folder is returned.
            if ((itemState & 4u) == 0 || !SteamUGC.GetItemInstallInfo(itemId, out var _, out var pchFolder, 1000u, out var _))
            {
                continue;
            }
            // A folder returned by Steam goes through the same GetModInfo path as a local one.
            MyModInfo modInfo = GetModInfo(pchFolder);
            if (modInfo == null)
            {
                continue;
            }
            Debug.Log("Found workshop mod: \"" + modInfo.title + "\" with uid " + modInfo.uid + ". Enabled: " + IsModEnabled(modInfo));
            mods.Add(modInfo);
        }
        return mods;
    }

    private static MyModInfo GetModInfo(string dir)
    {
        string configPath = dir + Path.DirectorySeparatorChar + "ModConfig.json";
        MyModInfo myModInfo = new MyModInfo();
        // folderName is the last path segment and becomes the title when the config has none;
        // ".../Mods/BetterMaps" gives "BetterMaps".
        string folderName = dir;
        if (dir.IndexOf(Path.DirectorySeparatorChar) >= 0)
        {
            folderName = dir.Substring(dir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        }
        try
        {
            // A mod folder with no config gets an empty "{}" file written to it, which then gives
            // all defaults.
            if (!File.Exists(configPath))
            {
                File.WriteAllText(configPath, "{}");
                Debug.Log("Creating new ModConfig file: " + dir);
            }
            string json = File.ReadAllText(configPath);
            // Blank text counts as an empty object; JSON that is not an object makes config null,
            // and the mod is rejected.
            Dictionary<string, object> config = (string.IsNullOrEmpty(json.Trim()) ? new Dictionary<string, object>() : (Json.Deserialize(json) as Dictionary<string, object>));
            if (config == null)
            {
                Debug.LogError("Mod config parsing error: " + dir);
                return null;
            }
            myModInfo.modFolder = dir;
            myModInfo.title = (config.ContainsKey("title") ? config["title"].ToString() : folderName);
            myModInfo.description = (config.ContainsKey("desc") ? config["desc"].ToString() : "");
            // uid and visibility go through ToString and are then parsed, so a value that does not
            // parse throws and the catch below rejects the whole mod.
            myModInfo.uid = (ulong)(config.ContainsKey("uid") ? ulong.Parse(config["uid"].ToString()) : 0L);
            // Visibility defaults to Private.
            myModInfo.visibility = (MyModInfo.Visibility)(config.ContainsKey("visibility") ? int.Parse(config["visibility"].ToString()) : (int)MyModInfo.Visibility.Private);
            myModInfo.creatorName = (config.ContainsKey("creator") ? config["creator"].ToString() : "");
            // tags is one comma-separated string; "a, b" becomes ["a", "b"].
            myModInfo.tags = (config.ContainsKey("tags") ? (config["tags"].ToString().Split(',').Select((string x) => x.Trim()).ToArray()) : new string[0]);
            string previewPath = dir + Path.DirectorySeparatorChar + "preview.png";
            if (File.Exists(previewPath))
            {
                // LoadImage replaces the 1x1 size with the PNG's size; the sprite uses a
                // bottom-left pivot and 128 pixels per unit.
                Texture2D texture = new Texture2D(1, 1);
                texture.LoadImage(File.ReadAllBytes(previewPath));
                myModInfo.image = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero, 128f);
            }
            return myModInfo;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            return null;
        }
    }
}
