/*
 * Text widget whose initData is a Func<string>; the function is called once in Initialize and then
 * every frame in Update, and each result is highlighted and shown.
 */
using System;
using TMPro;
using UnityEngine;

namespace Infrastructure
{
    public class DisplayBuilderWidgetUpdatingText : DisplayBuilderWidgetBase
    {
        [SerializeField]
        private TextMeshProUGUI text;
        protected Func<string> stringGetter;

        /// <summary>
        /// No change detection: the getter runs and the text is reassigned every frame while the
        /// widget is active.
        /// </summary>
        protected void Update()
        {
            SetText(stringGetter());
        }

        public override void Initialize(object initData)
        {
            if (!(initData is Func<string>))
            {
                Utils.LogException("{0} got wrong initializer of type {1}", GetType().Name, initData.GetType().Name);
                gameObject.SetActive(false);
                return;
            }
            stringGetter = initData as Func<string>;
            SetText(stringGetter());
        }
        private void SetText(string str)
        {
            text.text = TextUtils.FormatHighlight(str, "#85E29B");
        }
    }
}
