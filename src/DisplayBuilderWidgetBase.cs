/*
 * Base for display widgets; each receives its entry's initData through Initialize.
 */
using UnityEngine;

namespace Infrastructure
{
    public abstract class DisplayBuilderWidgetBase : MonoBehaviour
    {
        public abstract void Initialize(object initData);
    }
}
