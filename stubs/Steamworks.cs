// Stand-in for Steam and its workshop API (Steamworks, SteamManager). Steam cannot run here: nothing is
// downloaded; the workshop serves the subscribed items that a host has added.
using System.Collections.Generic;
using System.Linq;

public static class SteamManager
{
    /// <summary>
    /// False unless a host sets it.
    /// </summary>
    public static bool Initialized { get; set; }
}

namespace Steamworks
{
    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value) => m_PublishedFileId = value;
    }

    public static class SteamUGC
    {
        private static readonly List<(ulong id, string folder, uint state)> subscribed = new List<(ulong, string, uint)>();

        /// <summary>
        /// For the host: an item the user is subscribed to, with its install folder and state bits
        /// (4: installed).
        /// </summary>
        public static void AddSubscribedItem(ulong id, string installFolder, uint state) => subscribed.Add((id, installFolder, state));

        public static void ClearSubscribedItems() => subscribed.Clear();

        public static uint GetNumSubscribedItems() => (uint)subscribed.Count;

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            uint count = 0;
            for (; count < cMaxEntries && count < subscribed.Count && count < pvecPublishedFileID.Length; count++)
            {
                pvecPublishedFileID[count] = new PublishedFileId_t(subscribed[(int)count].id);
            }
            return count;
        }

        public static uint GetItemState(PublishedFileId_t nPublishedFileID) =>
            subscribed.FirstOrDefault(i => i.id == nPublishedFileID.m_PublishedFileId).state;

        /// <summary>
        /// The folder is cut to cchFolderSize - 1 characters; false for an unknown item.
        /// </summary>
        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            var item = subscribed.FirstOrDefault(i => i.id == nPublishedFileID.m_PublishedFileId);
            punSizeOnDisk = 0;
            punTimeStamp = 0;
            pchFolder = item.folder == null ? null : item.folder.Substring(0, System.Math.Min(item.folder.Length, (int)cchFolderSize - 1));
            return item.folder != null;
        }
    }
}
