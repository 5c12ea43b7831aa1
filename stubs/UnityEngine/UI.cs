// Stand-in for Unity's UI system (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events). Unity
// cannot run here: UI parts keep what they are given, events call their listeners, and a Graphic fills
// a VertexHelper when the host asks (FillVertices), as the engine does when vertices are dirty.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// An instantiated copy gets a new event of its own, as the engine copies no runtime listeners.
    /// </summary>
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() => listeners.ToList().ForEach(l => l());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) => listeners.ToList().ForEach(l => l(arg0));
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>
        /// Every active graphic whose world rect holds the pointer, the latest made first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var corners = new Vector3[4];
            foreach (var graphic in GameObject.all.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<UI.Graphic>().Reverse())
            {
                graphic.rectTransform.GetWorldCorners(corners);
                Vector2 p = eventData.position;
                if (p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y)
                {
                    raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    /// <summary>
    /// Keeps the vertices and triangle indices added.
    /// </summary>
    public class VertexHelper
    {
        public List<UIVertex> Vertices { get; } = new List<UIVertex>();
        public List<int> Indices { get; } = new List<int>();

        public void Clear()
        {
            Vertices.Clear();
            Indices.Clear();
        }

        public void AddVert(UIVertex v) => Vertices.Add(v);

        public void AddTriangle(int idx0, int idx1, int idx2) => Indices.AddRange(new[] { idx0, idx1, idx2 });
    }

    public class Graphic : UIBehaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);

        internal override bool NeedsRectTransform => true;

        public RectTransform rectTransform => (RectTransform)transform;

        public void SetVerticesDirty() { }

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        /// <summary>
        /// For the host: the vertices the graphic makes, as the engine asks for them when drawing.
        /// </summary>
        public VertexHelper FillVertices()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            return vh;
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Sliced = 1,
        }

        public Sprite sprite;
        public Type type;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class InputField : Selectable
    {
        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
    }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();
    }

    public class Slider : Selectable
    {
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth;
        public float minHeight;
        public float preferredWidth;
        public float preferredHeight;
    }
}
