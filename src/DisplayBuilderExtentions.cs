/*
 * Extension methods on a list of DisplayBuilderWidgetData that append widget entries, each pairing
 * a prefab name with the initData object that the widget's Initialize on that prefab receives.
 * Callers build the list in display order, one entry per widget, and most text helpers go through
 * AddTextType or AddTextIconType. Entries that carry text are skipped when the text is null or
 * empty unless addIfEmpty is true, while separators, buttons, textures and videos are always
 * appended. The initData is either a bare string, a float for the separator, or one of the nested
 * data classes declared on the widget types.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Infrastructure
{
    public static class DisplayBuilderExtentions
    {
        public static void AddTitle(this List<DisplayBuilderWidgetData> hoverData, 
            string title, bool addIfEmpty = false)
        {
            AddTextType(hoverData, "HoverWidgetTitlePrefab", title, addIfEmpty);
        }

        public static void AddTitleWithIcon(this List<DisplayBuilderWidgetData> hoverData,
            string title, Sprite icon, bool addIfEmpty = false)
        {
            // Shares the title prefab with AddTitle but passes a TextAndIconWidgetData, so the
            // widget on that prefab has to accept that class as well as a bare string.
            AddTextIconType(hoverData, "HoverWidgetTitlePrefab", title, icon, addIfEmpty);
        }

        public static void AddIconAndDesc(this List<DisplayBuilderWidgetData> hoverData,
            Sprite icon, string desc, Vector2 iconSize = default, bool addIfEmpty = false)
        {
            // Only x is checked, so the default Vector2.zero, or any size with an x of 0 such as
            // (0, 32), becomes the value from Utils.CreateVector2Nan, which
            // DisplayBuilderWidgetIconAndDesc tests with IsNan to keep the prefab's icon size.
            if (iconSize.x == 0)
            {
                iconSize = Utils.CreateVector2Nan();
            }
            // An icon alone does not keep the entry: a null or empty desc drops it even when icon
            // is set, unless addIfEmpty is true.
            if (addIfEmpty || !string.IsNullOrEmpty(desc))
            {
                hoverData.Add(new DisplayBuilderWidgetData()
                {
                    widgetPrefabName = "HoverWidgetIconAndDescPrefab",
                    initData = new DisplayBuilderWidgetIconAndDesc.IconAndDescData() { text = desc, icon = icon, iconSize = iconSize }
                });
            }
        }

        public static void AddTitleCentered(this List<DisplayBuilderWidgetData> hoverData, 
            string title, bool addIfEmpty = false)
        {
            AddTextType(hoverData, "DisplayBuilderTitleCenteredPrefab", title, addIfEmpty);
        }

        public static void AddSubtitle(this List<DisplayBuilderWidgetData> hoverData, 
                        string title, bool addIfEmpty = false)
        {
            AddTextType(hoverData, "DisplayBuilderSubtitlePrefab", title, addIfEmpty);
        }

        public static void AddText(this List<DisplayBuilderWidgetData> hoverData,
            string text, bool addIfEmpty = false)
        {
            AddTextType(hoverData, "HoverWidgetTextPrefab", text, addIfEmpty);
        }

        public static void AddTextWithIcon(this List<DisplayBuilderWidgetData> hoverData,
            string text, Sprite icon, bool addIfEmpty = false)
        {
            AddTextIconType(hoverData, "DisplayBuilderIconTextPrefab", text, icon, addIfEmpty);
        }

        /// <summary>
        /// The string itself is the initData here, so the named prefab's widget must accept a bare
        /// string; with addIfEmpty a null text is still added.
        /// </summary>
        public static void AddTextType(this List<DisplayBuilderWidgetData> hoverData,
            string prefabName, string text, bool addIfEmpty = false)
        {
            if (addIfEmpty || !string.IsNullOrEmpty(text))
            {
                hoverData.Add(new DisplayBuilderWidgetData()
                {
                    widgetPrefabName = prefabName,
                    initData = text
                });
            }
        }

        public static void AddTextIconType(this List<DisplayBuilderWidgetData> hoverData,
            string prefabName, string text, Sprite icon, bool addIfEmpty = false)
        {
            if (addIfEmpty || !string.IsNullOrEmpty(text))
            {
                hoverData.Add(new DisplayBuilderWidgetData()
                {
                    widgetPrefabName = prefabName,
                    initData = new DisplayBuilderWidgetText.TextAndIconWidgetData() { text = text, icon = icon }
                });
            }
        }

        /// <summary>
        /// The height is boxed as a float; 0 or any negative value leaves the prefab's own
        /// preferred height, because the separator widget applies only values above 0.
        /// </summary>
        public static void AddSeparator(this List<DisplayBuilderWidgetData> hoverData, float height = 0)
        {
            hoverData.Add(new DisplayBuilderWidgetData()
                {
                    widgetPrefabName = "DisplayBuilderSeparatorPrefab",
                    initData = height
                });
        }

        /// <summary>
        /// Always added regardless of text or image; isEnabled becomes the Button's interactable
        /// flag, and a null text or image still overwrites the prefab's label or sprite where those
        /// fields are wired.
        /// </summary>
        public static void AddButton(this List<DisplayBuilderWidgetData> hoverData, UnityAction action,
            string text = null, Sprite image = null, bool isEnabled = true)
        {
            hoverData.Add(new DisplayBuilderWidgetData()
            {
                widgetPrefabName = "DisplayBuilderButtonPrefab",
                initData = new DisplayBuilderWidgetButton.InitData()
                {
                    onClick = action,
                    text = text,
                    image = image,
                    enabled = isEnabled
                }
            });
        }

        public static void AddFullSizeImageTexture(this List<DisplayBuilderWidgetData> hoverData,
            string textureName)
        {
            // Prefixes the name with the Textures/ folder, loads it, and passes the result on to
            // the Texture overload.
            var texture = Utils.GetTexture("Textures/" + textureName, false);
            AddFullSizeImageTexture(hoverData, texture);
        }

        public static void AddFullSizeImageTexture(this List<DisplayBuilderWidgetData> hoverData,
            Texture texture)
        {
            hoverData.Add(new DisplayBuilderWidgetData()
            {
                widgetPrefabName = "DisplayBuilderTextureImagePrefab",
                initData = new DisplayBuilderWidgetTexture.InitData()
                {
                    texture = texture
                }
            });
        }

        public static void AddFullSizeVideo(this List<DisplayBuilderWidgetData> hoverData,
            string videoName)
        {
            // Loads the clip from the Videos/ folder through ResourceLoader and hands it to the
            // VideoClip overload.
            var clip = ResourceLoader<UnityEngine.Video.VideoClip>.GetResource("Videos/" + videoName, false);
            AddFullSizeVideo(hoverData, clip);
        }

        public static void AddFullSizeVideo(this List<DisplayBuilderWidgetData> hoverData,
            VideoClip video)
        {
            hoverData.Add(new DisplayBuilderWidgetData()
            {
                widgetPrefabName = "DisplayBuilderVideoPrefab",
                initData = new DisplayBuilderWidgetVideo.InitData()
                {
                    video = video
                }
            });
        }
    }
}
