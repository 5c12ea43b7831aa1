using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Infrastructure.MiniJSON;
using UnityEngine;
using Steamworks;

namespace Infrastructure;

/// <summary>
/// Lists are built lazily and then cached, so mods or enable flags changed after the first read do
/// not show up here.
/// </summary>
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
                // A local mod wins over a subscribed item with the same nonzero uid; a uid of 0 is
                // never treated as a duplicate.
                foreach (var x in workshopMods.Where(x => x.uid != 0 && !mods.Where(y => x.uid == y.uid).IsEmpty()))
                {
                    Debug.Log("Workshop mod exists locally, ignoring workshop version: " + x.uid);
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
                // Snapshot of enabled mods at first access; SetModEnabled does not refresh it.
                _activeMods = ModList.Where(x => IsModEnabled(x)).ToArray();
            }
            return _activeMods;
        }
    }

    public string[] ActiveModTitles => ActiveMods.Select(x => x.title).ToArray();


    /// <summary>
    /// A mod is disabled unless it has been set to enabled.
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

    public static bool IsLocalMod(MyModInfo mod)
    {
        Debug.Log($"Mod is local '{mod.modFolder}': {mod.modFolder.StartsWith(ModFolder)}");
        return mod.modFolder.StartsWith(ModFolder);
    }

    public void SetModEnabled(MyModInfo mod, bool enabled)
    {
        string modEnabledKey = GetModEnabledKey(mod);
        int val = (enabled ? 1 : 0);
        PlayerPrefs.SetInt(modEnabledKey, val);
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

    public static string ModFolder => Environment.CurrentDirectory.Replace('/', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "Modding" + Path.DirectorySeparatorChar + "Mods";

    /// <summary>
    /// The key depends on the folder path, so moving a mod's folder clears its enabled state.
    /// </summary>
    private static string GetModEnabledKey(MyModInfo mod)
    {
        return "_mod_enabled_" + mod.modFolder;
    }

    private static List<MyModInfo> GetLocalMods()
    {
        List<MyModInfo> list = new List<MyModInfo>();
        if (!Directory.Exists(ModFolder))
        {
            return list;
        }
        string[] directories = Directory.GetDirectories(ModFolder);
        foreach (string dir in directories)
        {
            MyModInfo modInfo = GetModInfo(dir);
            if (modInfo != null)
            {
                list.Add(modInfo);
                Debug.Log("Found local mod: \"" + modInfo.title + "\" with uid " + modInfo.uid + ". Enabled: " + IsModEnabled(modInfo));
            }
        }
        return list;
    }

    private static List<MyModInfo> GetWorkshopMods()
    {
        List<MyModInfo> list = new List<MyModInfo>();
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("Steam not initialized. No workshop mods.");
            return list;
        }
        uint numSubscribedItems = SteamUGC.GetNumSubscribedItems();
        PublishedFileId_t[] array = new PublishedFileId_t[numSubscribedItems];
        numSubscribedItems = SteamUGC.GetSubscribedItems(array, numSubscribedItems);
        for (int i = 0; i < (int)numSubscribedItems; i++)
        {
            PublishedFileId_t publishedFileId_t = array[i];
            uint itemState = SteamUGC.GetItemState(publishedFileId_t);
            Debug.Log("Workshop item " + publishedFileId_t.m_PublishedFileId.ToString() + " state: " + Convert.ToString(itemState, 2));
            // Bit 4 of the item state is tested, and the item is skipped when it is not set or
            // when no install folder is returned.
            if ((itemState & 4u) == 0 || !SteamUGC.GetItemInstallInfo(publishedFileId_t, out var _, out var pchFolder, 1000u, out var _))
            {
                continue;
            }
            MyModInfo modInfo = GetModInfo(pchFolder);
            if (modInfo == null)
            {
                continue;
            }
            Debug.Log("Found workshop mod: \"" + modInfo.title + "\" with uid " + modInfo.uid + ". Enabled: " + IsModEnabled(modInfo));
            list.Add(modInfo);
        }
        return list;
    }

    /// <summary>
    /// Missing ModConfig.json is created as "{}", so the mod's folder is written to; a blank file
    /// counts as empty settings. Any exception or non-object JSON returns null, and the mod is
    /// skipped.
    /// </summary>
    private static MyModInfo GetModInfo(string dir)
    {
        string text = dir + Path.DirectorySeparatorChar + "ModConfig.json";
        MyModInfo myModInfo = new MyModInfo();
        string text2 = dir;
        if (dir.IndexOf(Path.DirectorySeparatorChar) >= 0)
        {
            text2 = dir.Substring(dir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        }
        try
        {
            if (!File.Exists(text))
            {
                File.WriteAllText(text, "{}");
                Debug.Log("Creating new ModConfig file: " + dir);
            }
            string text3 = File.ReadAllText(text);
            Dictionary<string, object> dictionary = (string.IsNullOrEmpty(text3.Trim()) ? new Dictionary<string, object>() : (Json.Deserialize(text3) as Dictionary<string, object>));
            if (dictionary == null)
            {
                Debug.LogError("Mod config parsing error: " + dir);
                return null;
            }
            myModInfo.modFolder = dir;
            // The title defaults to the last folder name.
            myModInfo.title = (dictionary.ContainsKey("title") ? dictionary["title"].ToString() : text2);
            myModInfo.description = (dictionary.ContainsKey("desc") ? dictionary["desc"].ToString() : "");
            myModInfo.uid = (ulong)(dictionary.ContainsKey("uid") ? ulong.Parse(dictionary["uid"].ToString()) : 0L);
            // Visibility defaults to 2, which is Private.
            myModInfo.visibility = (MyModInfo.Visibility)(dictionary.ContainsKey("visibility") ? int.Parse(dictionary["visibility"].ToString()) : 2);
            myModInfo.creatorName = (dictionary.ContainsKey("creator") ? dictionary["creator"].ToString() : "");
            myModInfo.tags = (dictionary.ContainsKey("tags") ? ((string[])dictionary["tags"].ToString().Split(',').Select((string x) => x.Trim()).ToArray()) : new string[0]);
            string text4 = dir + Path.DirectorySeparatorChar + "preview.png";
            if (File.Exists(text4))
            {
                Texture2D texture2D = new Texture2D(1, 1);
                texture2D.LoadImage(File.ReadAllBytes(text4));
                // The pivot is at the bottom-left, with 128 pixels per unit.
                myModInfo.image = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), Vector2.zero, 128f);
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
