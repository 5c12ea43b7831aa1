/*
 * Checks the hover display builder. Extension helpers fill a list of DisplayBuilderWidgetData,
 * where each entry names a prefab and carries init data, and each widget type's Initialize applies
 * that data to its UI parts. The prefabs table maps each prefab name to a factory. Widget<T>
 * imitates a prefab by creating one child object for every serialised field, and Show builds one
 * widget per data entry in list order. Each test loads the "Empty" scene before and after it runs,
 * so objects created by one test do not remain in the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace MobileBase
{
    public class HoverDisplayTests : IDisposable
    {
        /// <summary>A game component's config data, describing it on hover.</summary>
        public class HealConfigData : ComponentConfigDataBase
        {
            /// <summary>
            /// The highlight tags in this text are expected to come out of the widget as colour
            /// tags.
            /// </summary>
            public override string GetDescriptionText() => "Heals <highlight>5</highlight>";
        }

        // The game's UI: the widget prefab behind each prefab name.
        private static readonly Dictionary<string, Func<DisplayBuilderWidgetBase>> prefabs = new Dictionary<string, Func<DisplayBuilderWidgetBase>>
        {
            ["HoverWidgetTitlePrefab"] = Widget<DisplayBuilderWidgetText>,
            ["HoverWidgetTextPrefab"] = Widget<DisplayBuilderWidgetText>,
            ["HoverWidgetIconAndDescPrefab"] = Widget<DisplayBuilderWidgetIconAndDesc>,
            ["DisplayBuilderSeparatorPrefab"] = Widget<DisplayBuilderWidgetSeparator>,
            ["DisplayBuilderButtonPrefab"] = Widget<DisplayBuilderWidgetButton>,
            ["DisplayBuilderTextureImagePrefab"] = Widget<DisplayBuilderWidgetTexture>,
            ["DisplayBuilderVideoPrefab"] = Widget<DisplayBuilderWidgetVideo>,
            ["UpdatingTextPrefab"] = Widget<DisplayBuilderWidgetUpdatingText>,
        };

        public HoverDisplayTests() => SceneManager.LoadScene("Empty");

        public void Dispose() => SceneManager.LoadScene("Empty");

        /// <summary>
        /// GetField returns null when there is no such non-public instance field, and the following
        /// SetValue call then throws.
        /// </summary>
        internal static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>A widget as its prefab is made: each serialized UI part on a child named after
        /// its field; an image's child also holds a LayoutElement.</summary>
        private static T Widget<T>() where T : DisplayBuilderWidgetBase
        {
            // UI widgets need a RectTransform, so it is added when the object is created rather
            // than afterwards.
            var widget = new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();
            // The loop walks from T up through its base types and stops before
            // DisplayBuilderWidgetBase, so that class's own fields are not filled. DeclaredOnly
            // makes sure each field is visited at exactly one level.
            for (var type = typeof(T); type != typeof(DisplayBuilderWidgetBase); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => f.IsDefined(typeof(SerializeField))))
                {
                    // The child is named after the field, which is how Part later finds it:
                    // "text", "icon", "button" and so on.
                    var part = new GameObject(field.Name, typeof(RectTransform));
                    part.transform.SetParent(widget.transform, false);
                    field.SetValue(widget, part.AddComponent(field.FieldType));
                    // Only Image fields get a LayoutElement, which is where the icon-size checks
                    // read their values.
                    if (field.FieldType == typeof(Image)) part.AddComponent<LayoutElement>();
                }
            }
            return widget;
        }

        private static T Part<T>(Component widget, string name) => Utils.FindChildWithName(widget.transform, name).GetComponent<T>();

        private static string Text(Component widget) => Part<TextMeshProUGUI>(widget, "text").text;

        private static List<DisplayBuilderWidgetBase> Show(List<DisplayBuilderWidgetData> data) =>
            data.Select(d =>
            {
                // A prefab name missing from the table throws KeyNotFoundException, so entries
                // such as the subtitle prefab cannot be shown here.
                var widget = prefabs[d.widgetPrefabName]();
                widget.Initialize(d.initData);
                return widget;
            }).ToList();

        [Fact]
        public void HoverListIsShownByTheWidgetsItNames()
        {
            var icon = Sprite.Create(new Texture2D(8, 8), default, default);
            // The video widget is expected to load "intro" from this resource, and the clip's 640
            // by 480 size drives the screen texture and the layout.
            Resources.Add("Videos/intro", new VideoClip { width = 640, height = 480 });
            int clicks = 0, hp = 3;
            // With a null text only the title entry is added; the total of 8 widgets shows this.
            var data = new List<DisplayBuilderWidgetData>(DisplayBuilderWidgetData.GetTitleAndTextData("Healer", null));
            new HealConfigData().AddDisplayBuilderData(data);
            // Base config data adds nothing to the list: the entry after the heal text is the
            // icon-and-description entry.
            new ComponentConfigDataBase().AddDisplayBuilderData(data);
            data.AddIconAndDesc(icon, "Costs <highlight>2</highlight>", new Vector2(32, 24));
            data.AddSeparator(12);
            data.AddButton(() => clicks++, "Hire", isEnabled: false);
            data.AddFullSizeImageTexture(new Texture2D(1920, 1080));
            data.AddFullSizeVideo("intro");
            data.Add(new DisplayBuilderWidgetData { widgetPrefabName = "UpdatingTextPrefab", initData = (Func<string>)(() => $"HP <highlight>{hp}</highlight>") });

            var w = Show(data);
            Assert.Equal(8, w.Count);
            // The title was given no icon, so its icon child is switched off.
            Assert.Equal(("Healer", false), (Text(w[0]), Part<Image>(w[0], "icon").gameObject.activeSelf));
            Assert.Equal("Heals <color=#85E29B>5</color>", Text(w[1]));
            var iconSize = Part<LayoutElement>(w[2], "icon");
            Assert.Equal(("Costs <color=#85E29B>2</color>", icon), (Text(w[2]), Part<Image>(w[2], "icon").sprite));
            // The requested icon size sets both the minimum and the preferred width and height of
            // the icon's layout element.
            Assert.Equal((32f, 32f, 24f, 24f), (iconSize.minWidth, iconSize.preferredWidth, iconSize.minHeight, iconSize.preferredHeight));
            Assert.Equal(12f, Part<LayoutElement>(w[3], "layoutElement").preferredHeight);
            var button = Part<Button>(w[4], "button");
            button.onClick.Invoke();
            // The button shows its label and is not interactable, but invoking onClick directly
            // still runs the action once.
            Assert.Equal(("Hire", false, 1), (Text(w[4]), button.interactable, clicks));
            // Two buttons made from one prefab each run their own action; the prefab keeps its own.
            string clicked = null;
            var train = Utils.InstantiateChild(w[4], null);
            var demolish = Utils.InstantiateChild(w[4], null);
            // Each copy gets its own onClick. Clicking train appends only "train", and the
            // original button still increments clicks, so no listener is shared.
            train.Initialize(new DisplayBuilderWidgetButton.InitData { onClick = () => clicked += "train" });
            demolish.Initialize(new DisplayBuilderWidgetButton.InitData { onClick = () => clicked += "demolish" });
            Part<Button>(train, "button").onClick.Invoke();
            button.onClick.Invoke();
            Assert.Equal(("train", 2), (clicked, clicks));
            // Width 100 shows 1920x1080 at height 56.25, and a 640x480 video at height 75.
            Assert.Equal(56.25f, Part<LayoutElement>(w[5], "layoutElement").preferredHeight);
            var player = Part<VideoPlayer>(w[6], "videoPlayer");
            var screen = Part<RawImage>(w[6], "image").texture;
            // The player renders into a texture the size of the clip, the raw image displays that
            // same texture, and the player reports that it is prepared.
            Assert.Equal((player.targetTexture, 640, 480, true), (screen, screen.width, screen.height, player.isPrepared));
            Assert.Equal(75f, Part<LayoutElement>(w[6], "layoutElement").preferredHeight);
            Assert.Equal("HP <color=#85E29B>3</color>", Text(w[7]));

            hp = 2;
            // After the image width becomes 400, the height should be 400 * 1080 / 1920 = 225.
            Part<RawImage>(w[5], "image").rectTransform.sizeDelta = new Vector2(400, 10);
            // One engine step both re-evaluates the updating text's Func and recomputes the
            // image's layout height.
            EngineLoop.Step();
            Assert.Equal("HP <color=#85E29B>2</color>", Text(w[7]));
            Assert.Equal(225f, Part<LayoutElement>(w[5], "layoutElement").preferredHeight);
        }

        [Fact]
        public void EmptyTextsAreLeftOutAndUnsetValuesKeepThePrefabs()
        {
            var data = new List<DisplayBuilderWidgetData>();
            // Empty text, a title with no text, and a description that is empty each add no entry
            // at all.
            data.AddText("");
            data.AddTitleWithIcon(null, null);
            data.AddIconAndDesc(null, "");
            Assert.Empty(data);
            // An empty subtitle given true is still added.
            data.AddSubtitle("", true);
            data.AddButton(null);
            data.AddSeparator();
            data.AddIconAndDesc(null, "Plain");
            // An empty title with a text yields only the text entry, and two nulls still yield a
            // text entry whose init data is null.
            data.AddRange(DisplayBuilderWidgetData.GetTitleAndTextData("", "Body"));
            data.AddRange(DisplayBuilderWidgetData.GetTitleAndTextData(null, null));
            Assert.Equal(new[] { "DisplayBuilderSubtitlePrefab", "DisplayBuilderButtonPrefab", "DisplayBuilderSeparatorPrefab", "HoverWidgetIconAndDescPrefab", "HoverWidgetTextPrefab", "HoverWidgetTextPrefab" },
                data.Select(d => d.widgetPrefabName));
            Assert.Equal(("Body", null), (data[4].initData, data[5].initData));

            var separator = Widget<DisplayBuilderWidgetSeparator>();
            Part<LayoutElement>(separator, "layoutElement").preferredHeight = 8;
            // The default separator data leaves the prefab's height of 8 alone instead of
            // overwriting it.
            separator.Initialize(data[2].initData);
            Assert.Equal(8f, Part<LayoutElement>(separator, "layoutElement").preferredHeight);
            // Without an icon the icon is hidden; without a size its layout stays.
            var noIcon = Widget<DisplayBuilderWidgetIconAndDesc>();
            noIcon.Initialize(data[3].initData);
            Assert.Equal(("Plain", false), (Text(noIcon), Part<Image>(noIcon, "icon").gameObject.activeSelf));
            var icon = Sprite.Create(new Texture2D(8, 8), default, default);
            Color red = new Color(1, 0, 0, 1), blue = new Color(0, 0, 1, 1);
            var unsized = Widget<DisplayBuilderWidgetIconAndDesc>();
            Part<LayoutElement>(unsized, "icon").preferredWidth = 20;
            // A NaN size leaves the prefab's preferred width of 20 in place. The icon takes the
            // given red, and the text colour stays white because none was given.
            unsized.Initialize(new DisplayBuilderWidgetIconAndDesc.IconAndDescData { text = "", icon = icon, iconSize = Utils.CreateVector2Nan(), iconColor = red });
            Assert.Equal((20f, red, "", new Color(1, 1, 1, 1)), (Part<LayoutElement>(unsized, "icon").preferredWidth, Part<Image>(unsized, "icon").color, Text(unsized), Part<TextMeshProUGUI>(unsized, "text").color));
            var coloured = Widget<DisplayBuilderWidgetText>();
            // The text widget applies the text colour and the icon colour separately, and it sets
            // the icon sprite.
            coloured.Initialize(new DisplayBuilderWidgetText.TextAndIconWidgetData { text = "T", icon = icon, textColor = blue, iconColor = red });
            Assert.Equal((blue, red, icon), (Part<TextMeshProUGUI>(coloured, "text").color, Part<Image>(coloured, "icon").color, Part<Image>(coloured, "icon").sprite));
        }

        [Fact]
        public void WrongInitTypesAreLoggedAndHideOnlyTheTextWidgets()
        {
            var hidden = new DisplayBuilderWidgetBase[] { Widget<DisplayBuilderWidgetText>(), Widget<DisplayBuilderWidgetIconAndDesc>(), Widget<DisplayBuilderWidgetUpdatingText>() };
            var kept = new DisplayBuilderWidgetBase[] { Widget<DisplayBuilderWidgetSeparator>(), Widget<DisplayBuilderWidgetButton>(), Widget<DisplayBuilderWidgetTexture>(), Widget<DisplayBuilderWidgetVideo>() };
            Part<LayoutElement>(kept[0], "layoutElement").preferredHeight = 8;
            Part<TextMeshProUGUI>(kept[1], "text").text = "Prefab";
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                // An int is the wrong init type for every one of these widgets.
                foreach (var widget in hidden.Concat(kept)) widget.Initialize(5);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Splitting on "Int32" yields one more piece than the number of matches, so 7 means
            // one log line per widget.
            Assert.Equal(7, log.ToString().Split("Int32").Length - 1);
            // The text-based widgets hide themselves on bad data. The others stay active and keep
            // their prefab values, as the next checks show.
            Assert.All(hidden, w => Assert.False(w.gameObject.activeSelf));
            Assert.All(kept, w => Assert.True(w.gameObject.activeSelf));
            Assert.Equal((8f, "Prefab"), (Part<LayoutElement>(kept[0], "layoutElement").preferredHeight, Text(kept[1])));
            Assert.Null(Part<RawImage>(kept[2], "image").texture);
        }
    }
}
