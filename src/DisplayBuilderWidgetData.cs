/*
 * One entry in a display list: the name of the widget prefab to build and the object handed to
 * that widget's Initialize.
 */
using UnityEngine;

namespace Infrastructure
{
    public class DisplayBuilderWidgetData
    {
        public string widgetPrefabName;
        public object initData;

        public static DisplayBuilderWidgetData[] GetTitleAndTextData(string title, string body)
        {
            var titleData = new DisplayBuilderWidgetData()
            {
                widgetPrefabName = "HoverWidgetTitlePrefab",
                initData = title
            };
            var descData = new DisplayBuilderWidgetData()
            {
                widgetPrefabName = "HoverWidgetTextPrefab",
                initData = body
            };

            // Drops whichever part is empty; when both are null or empty the title check wins and
            // a single text entry with the empty body is returned, so the array is never empty.
            if (string.IsNullOrEmpty(title))
            {
                return new[] { descData };
            }
            if (string.IsNullOrEmpty(body))
            {
                return new[] { titleData };
            }

            return new[] { titleData, descData };
        }
    }
}
