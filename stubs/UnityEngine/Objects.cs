// Stand-in for the Unity engine's object model (UnityEngine: Object, GameObject, Component, Transform,
// RectTransform, Behaviour, MonoBehaviour, Camera, CanvasGroup). Unity cannot run here: objects live in
// one list, Destroy acts at once, and a destroyed object compares equal to null, as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            // The object, its children and its components are marked destroyed, and OnDestroy
            // runs, within this call, unlike Unity, which destroys after the current update; so
            // the object already equals null on the caller's next line.
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() => destroyed = true;

        /// <summary>
        /// Keeps the object's root game object through SceneManager.LoadScene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // The root of any object is kept, even when a child is passed, unlike Unity, which
            // keeps only root objects and leaves a child in place with a warning.
            GameObject obj = target as GameObject ?? (target as Component)?.gameObject;
            if (obj != null) obj.transform.Root.gameObject.keptOnLoad = true;
        }

        /// <summary>
        /// A game object is copied with its components and children; references among them are
        /// pointed at the copies, and each copy gets its own events. A component is copied with its
        /// game object.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Component component)
            {
                var map = GameObject.Clone(component.gameObject);
                return (T)map[component];
            }
            return (T)GameObject.Clone((GameObject)(Object)original)[original];
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => obj != null;
        public override bool Equals(object other) => other is Object obj ? this == obj : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;

        public int layer;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            all.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is called here, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Creates the component and calls its Awake. A UI graphic gets a RectTransform, as the
        /// engine requires one.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            if (component.NeedsRectTransform && !(transform is RectTransform)) UseRectTransform();
            component.gameObject = this;
            components.Add(component);
            EngineLoop.Call(component, "Awake");
            return component;
        }

        private void UseRectTransform()
        {
            Transform old = transform;
            var rect = new RectTransform { gameObject = this, localPosition = old.localPosition, localScale = old.localScale, localEulerAngles = old.localEulerAngles };
            components[0] = rect;
            rect.SetParent(old.parent, false);
            foreach (Transform child in old) child.SetParent(rect, false);
            old.SetParent(null, false);
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            foreach (Transform child in transform) child.gameObject.DestroyNow();
            foreach (var component in components.ToList()) component.DestroyNow();
            transform.SetParent(null, false);
            all.Remove(this);
        }

        internal static Dictionary<Object, Object> Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            CloneHierarchy(original, null, map).name = original.name + "(Clone)";
            foreach (var copy in map.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                for (var type = copy.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(copy);
                        // Each event becomes a new empty one, so the original's listeners,
                        // persistent ones too, are dropped, unlike Unity, which copies an event's
                        // serialized listeners.
                        if (value is Events.UnityEventBase) field.SetValue(copy, Activator.CreateInstance(value.GetType()));
                        else if (value is Object obj && map.TryGetValue(obj, out var mapped)) field.SetValue(copy, mapped);
                    }
                }
            }
            foreach (var copy in map.Values.OfType<Component>()) EngineLoop.Call(copy, "Awake");
            return map;
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform.GetType()) { layer = original.layer, activeSelf = original.activeSelf };
            original.transform.CopyTo(copy.transform);
            copy.transform.SetParent(parent, false);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Skip(1))
            {
                var componentCopy = component.CloneComponent();
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
                map[component] = componentCopy;
            }
            foreach (Transform child in original.transform) CloneHierarchy(child.gameObject, copy.transform, map);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal virtual bool NeedsRectTransform => false;

        /// <summary>
        /// MemberwiseClone copies every field, private and unserialized ones too, and the copy
        /// shares any array or list with the original, unlike Unity, which copies serialized fields
        /// only and gives the copy its own lists.
        /// </summary>
        internal Component CloneComponent() => (Component)MemberwiseClone();

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void DestroyNow()
        {
            base.DestroyNow();
            EngineLoop.Call(this, "OnDestroy");
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        internal Transform Root => parentTransform is null ? this : parentTransform.Root;

        /// <summary>
        /// World position: the parents' positions and scales applied to the local position (there is
        /// no rotation here).
        /// </summary>
        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition);
            set => localPosition = parentTransform is null ? value : Divide(value - parentTransform.position, parentTransform.lossyScale);
        }

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// With worldPositionStays the world position and scale are kept and the local values change.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = worldPosition;
            localScale = newParent is null ? worldScale : Divide(worldScale, newParent.lossyScale);
        }

        internal virtual void CopyTo(Transform copy)
        {
            copy.localPosition = localPosition;
            copy.localScale = localScale;
            copy.localEulerAngles = localEulerAngles;
        }

        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>
        /// Local rect around the pivot: sizeDelta plus the part of the parent's size between the anchors.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentRect.size);
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }

        /// <summary>
        /// The pivot's place relative to its anchor point in the parent's rect.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorPoint;
            set => localPosition = new Vector3(value.x + AnchorPoint.x, value.y + AnchorPoint.y, localPosition.z);
        }

        private Vector2 AnchorPoint
        {
            get
            {
                var anchor = new Vector2(anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y);
                return ParentRect.min + Vector2.Scale(anchor, ParentRect.size);
            }
        }

        /// <summary>
        /// Lower-left corner relative to the lower-left anchor; setting it keeps offsetMax.
        /// </summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set => SetOffsets(value, offsetMax);
        }

        /// <summary>
        /// Upper-right corner relative to the upper-right anchor; setting it keeps offsetMin.
        /// </summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set => SetOffsets(offsetMin, value);
        }

        private void SetOffsets(Vector2 min, Vector2 max)
        {
            sizeDelta = max - min;
            anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
        }

        /// <summary>
        /// Bottom-left, top-left, top-right, bottom-right, in world space.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 scale = lossyScale, origin = position;
            corners[0] = origin + Vector3.Scale(scale, new Vector3(r.x, r.y, 0f));
            corners[1] = origin + Vector3.Scale(scale, new Vector3(r.x, r.y + r.height, 0f));
            corners[2] = origin + Vector3.Scale(scale, new Vector3(r.x + r.width, r.y + r.height, 0f));
            corners[3] = origin + Vector3.Scale(scale, new Vector3(r.x + r.width, r.y, 0f));
        }

        internal override void CopyTo(Transform copy)
        {
            base.CopyTo(copy);
            var rectCopy = (RectTransform)copy;
            rectCopy.anchorMin = anchorMin;
            rectCopy.anchorMax = anchorMax;
            rectCopy.pivot = pivot;
            rectCopy.sizeDelta = sizeDelta;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// No renderer: world space is screen space, with or without a camera.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: changing it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Runs the routine to its first yield now; EngineLoop.Step resumes it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    /// <summary>
    /// No renderer: a screen of pixelWidth by pixelHeight with world space as screen space.
    /// </summary>
    public class Camera : Behaviour
    {
        private static Camera mainCamera;

        public int pixelWidth = 1920;
        public int pixelHeight = 1080;

        /// <summary>
        /// When there is no main camera, a new one is made, unlike Unity, which returns null when
        /// no enabled camera is tagged MainCamera.
        /// </summary>
        public static Camera main => mainCamera != null ? mainCamera : mainCamera = new GameObject("Main Camera").AddComponent<Camera>();

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}
