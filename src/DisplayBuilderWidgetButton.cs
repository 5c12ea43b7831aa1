/*
 * Button widget for display lists: Initialize takes a DisplayBuilderWidgetButton.InitData and
 * copies its label, sprite, click handler and enabled flag onto the serialized Button. A null
 * initData leaves the prefab as it is, and any other type is logged and ignored.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.EventSystems;

namespace Infrastructure
{
    public class DisplayBuilderWidgetButton : DisplayBuilderWidgetBase
    {
        [SerializeField]
        protected Button button;
        [SerializeField]
        protected TextMeshProUGUI text;
        [SerializeField]
        protected Image image;

        public override void Initialize(object initData)
        {
            if (initData != null)
            {
                if (!(initData is InitData))
                {
                    Utils.LogException("initData for DisplayBuilderWidgetButton not a DisplayBuilderWidgetButton.InitData but a " +
                        initData.GetType());
                    return;
                }
                var data = initData as InitData;
                // Text and image are optional on the prefab, so each is set only when wired;
                // button has no such check and must be assigned.
                if (text != null)
                {
                    text.text = data.text;
                }
                if (image != null)
                {
                    image.sprite = data.image;
                }
                button.SetOnClick(data.onClick);
                button.interactable = data.enabled;
            }
        }

        public class InitData
        {
            public UnityEngine.Events.UnityAction onClick;
            public string text;
            public Sprite image;
            /// <summary>
            /// Defaults to true, so a button is interactable unless the caller turns it off.
            /// </summary>
            public bool enabled = true;
        }
    }
}
