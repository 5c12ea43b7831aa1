/*
 * Separator widget whose optional float initData sets the preferred height of its LayoutElement.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Infrastructure
{
    public class DisplayBuilderWidgetSeparator : DisplayBuilderWidgetBase
    {
        [SerializeField]
        protected LayoutElement layoutElement;

        public override void Initialize(object initData)
        {
            if (initData != null)
            {
                if (!(initData is float))
                {
                    Utils.LogException("initData for DisplayBuilderWidgetSeparator not a float but a " +
                        initData.GetType());
                    return;
                }
                var data = (float)initData;
                // Zero, the AddSeparator default, or a negative value keeps the prefab's preferred
                // height; a null initData also leaves it unchanged.
                if (data > 0)
                {
                    layoutElement.preferredHeight = data;
                }
            }
        }
    }
}
