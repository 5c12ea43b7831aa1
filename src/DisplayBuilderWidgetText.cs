/*
 * Text widget with an optional icon that accepts a bare string or a TextAndIconWidgetData, working
 * like DisplayBuilderWidgetIconAndDesc without icon sizing. A string hides the icon; the data
 * class sets the text and applies text and icon colors only when they are not Color.clear. Any
 * other type is logged and the GameObject deactivated.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Infrastructure
{
    public class DisplayBuilderWidgetText : DisplayBuilderWidgetBase
    {
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private Image icon;

        public override void Initialize(object initData)
        {
            if (initData is string)
            {
                SetText(initData as string);
                if (icon != null)
                {
                    icon.gameObject.SetActive(false);
                }
            }
            else if (initData is TextAndIconWidgetData)
            {
                var data = initData as TextAndIconWidgetData;
                SetText(data.text);
                if (data.textColor != Color.clear)
                {
                    text.color = data.textColor;
                }
                // Without a sprite the icon object is hidden, so the prefab's own icon image is
                // not shown.
                if (icon != null && data.icon != null)
                {
                    icon.sprite = data.icon;
                    if (data.iconColor != Color.clear)
                    {
                        icon.color = data.iconColor;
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
                return;
            }
        }

        /// <summary>
        /// Unlike DisplayBuilderWidgetIconAndDesc, null or empty text is passed straight to
        /// FormatHighlight with the same highlight color.
        /// </summary>
        private void SetText(string str)
        {
            text.text = TextUtils.FormatHighlight(str, "#85E29B");
        }

        public class TextAndIconWidgetData
        {
            public string text;
            public Sprite icon;
            public Color textColor = Color.clear;
            public Color iconColor = Color.clear;
        }
    }
}
