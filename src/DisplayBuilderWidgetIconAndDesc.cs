/*
 * Widget that shows a description with an optional icon. Initialize accepts either a bare string,
 * which shows the text and hides the icon, or an IconAndDescData, whose colors and icon size
 * override the prefab only when they differ from their default markers. Text is passed through
 * TextUtils.FormatHighlight with a fixed highlight color. Any other initData type is logged and
 * the widget's GameObject is deactivated.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.EventSystems;

namespace Infrastructure
{
    public class DisplayBuilderWidgetIconAndDesc : DisplayBuilderWidgetBase
    {
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private Image icon;

        public override void Initialize(object initData)
        {
            if (initData is string str)
            {
                SetText(str);
                if (icon != null)
                {
                    icon.gameObject.SetActive(false);
                }
            }
            else if (initData is IconAndDescData iconAndDesc)
            {
                SetText(iconAndDesc.text);
                // Color.clear marks an unset color, so a caller cannot make the text fully
                // transparent through this field.
                if (iconAndDesc.textColor != Color.clear)
                {
                    text.color = iconAndDesc.textColor;
                }
                if (icon != null && iconAndDesc.icon != null)
                {
                    icon.sprite = iconAndDesc.icon;
                    if (iconAndDesc.iconColor != Color.clear)
                    {
                        icon.color = iconAndDesc.iconColor;
                    }
                    // The NaN default, also what AddIconAndDesc substitutes for a zero width,
                    // keeps the LayoutElement sizes from the prefab.
                    if (!iconAndDesc.iconSize.IsNan())
                    {
                        var layoutElem = icon.gameObject.GetComponent<LayoutElement>();
                        if (layoutElem != null)
                        {
                            // Min and preferred get the same value so layout neither shrinks the
                            // icon below nor prefers anything other than the requested size; e.g.
                            // (24, 24) gives a 24 by 24 icon.
                            layoutElem.minWidth = layoutElem.preferredWidth = iconAndDesc.iconSize.x;
                            layoutElem.minHeight = layoutElem.preferredHeight = iconAndDesc.iconSize.y;
                        }
                    }
                }
                else if (icon != null)
                {
                    icon.gameObject.SetActive(false);
                }
            }
            else
            {
                Utils.LogException("{0} got wrong initializer of type {1}", GetType().Name, initData.GetType().Name);
                gameObject.SetActive(false);
            }
        }

        private void SetText(string str)
        {
            // Null or empty text is cleared directly instead of being passed to FormatHighlight.
            if (string.IsNullOrEmpty(str))
            {
                text.text = "";
                return;
            }
            text.text = TextUtils.FormatHighlight(str, "#85E29B");
        }

        public class IconAndDescData
        {
            public string text;
            public Sprite icon;
            public Color textColor = Color.clear;
            public Color iconColor = Color.clear;
            public Vector2 iconSize = new Vector2(float.NaN, float.NaN);
        }
    }
}
