using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Generic base class for any config data used for hovering over components.
    /// </summary>
    public class ComponentConfigDataBase
    {
        public virtual string GetDescriptionText()
        {
            return null;
        }

        /// <summary>
        /// Adds a description widget only when subclasses return non-empty text.
        /// </summary>
        public virtual void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData)
        {
            var description = GetDescriptionText();
            if (!string.IsNullOrEmpty(description))
            {
                displayData.AddText(description);
            }
        }
    }
}
